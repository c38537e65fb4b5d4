namespace PeltaFen.OnlineConsultant.Data.Provider
{
    /// <summary>
    ///   Specifies method that handles AliasChanged event of DataProvider class.
    /// </summary>
    /// <typeparam name="TObject">The type of the aliased object.</typeparam>
    /// <param name="sender">An object which raised the event.</param>
    /// <param name="args">An object containing event-specific data.</param>
    public delegate void AliasChangedEventHandler<TObject>(object sender, AliasChangedEventArgs<TObject> args);
}
