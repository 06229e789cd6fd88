namespace RENBEBEX.Integration.Codes.Crosswalk {
    /// <summary>
    /// Allows for validation of document data
    /// </summary>
    public interface IValidatable
    {
        /// <summary>
        /// Validate data.
        /// </summary>
        void Validate();
    }
}
