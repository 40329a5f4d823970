namespace I2.Loc
{
    /// <summary>
    /// Determines how loc data imported from google or spreadsheet files updates to existing and current terms. 
    /// <para>Replace deletes all existing terms, Merge keeps existing term & translations, and Add only Adds missing terms </para>
    /// </summary>
    public enum eSpreadsheetUpdateMode
    {
        /// <summary>
        /// No changes
        /// </summary>
        None,
        /// <summary>
        /// Deletes all the terms before Importing the spreadsheet
        /// </summary>
        Replace,
        /// <summary>
        /// Keeps the current translations if existed, adds terms and languages as needed to build the union of the languages and terms.
        /// </summary>
        Merge,
        /// <summary>
        /// Keeps the existing translations and terms, only the new ones that didn't exist before.
        /// </summary>
        AddNewTerms
    };
}
