namespace LORVARA.LordaRia.IO
{
    /// <summary>
    /// Outcome of a call to a device: whether it succeeded, and a message when it did not.
    /// </summary>
    public interface ICommunicationCallResult
    {
        bool Result { get; }

        string Message { get; }
    }

    /// <summary>
    /// Outcome of a call to a device that also returns a value.
    /// </summary>
    public interface ICommunicationCallResult<T> : ICommunicationCallResult
    {
        T Obj { get; }
    }
}
