namespace ChimaeraPlatform
{
    /// <summary>
    /// Function to handle the finalized state of any given ChimaeraOperation.
    /// </summary>
    /// <param name="operation">The associated transport operation.</param>
    delegate void TransportOperationDelegate(TransportOperation operation);
}
