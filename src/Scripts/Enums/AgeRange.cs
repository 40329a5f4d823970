/*
 * Three age brackets, from 20–59 up to 70–79.
 */
namespace MCT
{
    public enum AgeRange
    {
        From20To59,
        From60To69,
        From70To79,
    }
}
