/*
 * Base class that gives each test a freshly started T_StandInDevice and a T_Controller pointed at
 * its loopback port. Derived tests can ask for the separate data channel or leave the controller
 * closed. xUnit disposes the instance after each test; the controller is disposed before the
 * device it talks to.
 */
using System;
using System.Net;
using System.Threading;
using DeviceStandIn;
using Xunit;

namespace BIS_V_TCPIP_DLL.Tests
{
    /// <summary>An in-process stand-in device and a T_Controller opened on it.</summary>
    public abstract class T_StandInTestBase : IDisposable
    {
        protected readonly T_StandInDevice device = new T_StandInDevice();
        protected readonly T_Controller controller;

        protected T_StandInTestBase(bool sepDataChannel = false, bool open = true)
        {
            device.Start();
            controller = new T_Controller(new IPEndPoint(IPAddress.Loopback, device.Port), 1, sepDataChannel);
            // open: false lets tests check how the controller behaves before Open.
            if (open) controller.Open();
        }

        public virtual void Dispose()
        {
            controller.Dispose();
            device.Dispose();
        }

        protected static void WaitFor(Func<bool> condition)
        {
            // Polls every 10 ms for up to 300 tries, about 3 s, and asserts the condition once
            // more so that a timeout fails.
            for (int i = 0; i < 300 && !condition(); i++) Thread.Sleep(10);
            Assert.True(condition());
        }

        protected static byte[] Bytes(string text) => System.Text.Encoding.ASCII.GetBytes(text);
    }
}
