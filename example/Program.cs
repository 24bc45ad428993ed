// The reader driver's caller: connects, writes CODE when given, reads it back and disconnects.
// Usage: dotnet run --project example -- ADDRESS PORT [CODE]
using System;
using LORVARA.LordaRia.IO;
using LORVARA.LordaRia.IO.Elnovex;
using LORVARA.LordaRia.Shared;

namespace ReaderExample
{
    internal sealed class PrintingExceptionHandler : IExceptionHandler
    {
        public void Handle(Exception exception) => Console.Error.WriteLine("error: " + exception.Message);
    }

    internal static class Program
    {
        /// <summary>
        /// Exit codes: 2 for bad arguments, 1 when connecting, writing or reading fails, and 0 when
        /// the read succeeds.
        /// </summary>
        private static int Main(string[] args)
        {
            // PORT must parse as a ushort, so "70000" or "abc" prints the usage line.
            if (args.Length < 2 || !ushort.TryParse(args[1], out ushort port))
            {
                Console.Error.WriteLine("usage: ReaderExample ADDRESS PORT [CODE]");
                return 2;
            }

            // The using block disposes the reader on every return, including the early ones that
            // skip Disconnect.
            using (var reader = new ElnovexBIS018JRFTagReader(new PrintingExceptionHandler(), args[0], port))
            {
                if (!reader.Connect()) return 1;

                // With no CODE, 16 is read; with CODE "ABC", the read length becomes 3, the code's
                // character count.
                uint length = 16;
                if (args.Length > 2)
                {
                    if (!reader.WriteCode(args[2])) return 1;
                    length = (uint)args[2].Length;
                    Console.WriteLine("written: " + args[2]);
                }

                // Reads from head 1 at address 0.
                ICommunicationCallResult<string> read = reader.ReadCode(1, 0, length);
                Console.WriteLine(read.Result ? "read: " + read.Obj : "read failed: " + read.Message);

                reader.Disconnect();
                return read.Result ? 0 : 1;
            }
        }
    }
}
