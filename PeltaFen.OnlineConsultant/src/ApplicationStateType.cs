namespace PeltaFen.OnlineConsultant
{
    /// <summary>
    ///   Specifies type of the application state.
    /// </summary>
    public enum ApplicationStateType
    {
        /// <summary>
        ///   Application was activated by user action.
        /// </summary>
        Activated,

        /// <summary>
        ///   Application was deactivated by user action.
        /// </summary>
        Deactivated
    }
}
