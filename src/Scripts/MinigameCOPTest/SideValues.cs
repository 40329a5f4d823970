/*
 * Pairs one value per foot. A (left, right) tuple converts to it implicitly, and Map applies one
 * function to both sides.
 */
using System;

namespace MCT
{
    public struct SideValues<T>
    {
        public T Left;
        public T Right;

        public SideValues<T> Map(Func<T, T> func) => (func(Left), func(Right));

        public static implicit operator SideValues<T>((T l, T r) tup) => new SideValues<T>
        {
            Left = tup.l,
            Right = tup.r
        };
        
        public override string ToString() => $"[SideValues] Left = {Left} | Right = {Right}";
    }
}
