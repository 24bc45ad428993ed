using System;

namespace LORVARA.LordaRia.Shared
{
    /// <summary>
    /// Receives the exceptions that a driver catches. The driver's caller hands it in.
    /// </summary>
    public interface IExceptionHandler
    {
        void Handle(Exception exception);
    }
}
