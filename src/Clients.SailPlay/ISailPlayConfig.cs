namespace Clients.SailPlay
{
    /// <summary>A SailPlay account: the server and the store department that the cash desk signs in as.</summary>
    public interface ISailPlayConfig
    {
        /// <summary>
        /// Read on every request. Changing any of these four makes LoginClient sign in again.
        /// </summary>
        string Server { get; }
        string PinCode { get; }
        string StoreDepartmentId { get; }
        string StoreDepartmentKey { get; }
    }
}
