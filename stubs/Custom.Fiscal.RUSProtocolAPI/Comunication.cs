// Stand-in for the Custom printer's protocol library (simulated printer), not the real library.
// Connection parameters and the port status event; no port or socket is ever opened.
using System;
using RJCP.IO.Ports;

namespace Custom.Fiscal.RUSProtocolAPI.Comunication
{
    public class SerialPortParams
    {
        public int BaudRate { get; set; }
        public int DataBits { get; set; }
        public Handshake HandshakeProp { get; set; }
        public Parity Parity { get; set; }
        public string PortName { get; set; }
        public StopBits StopBits { get; set; }
        public bool Dtr { get; set; }
        public bool Rts { get; set; }
    }

    public class EthernetPortParams
    {
        public string Address { get; set; }
        public int Port { get; set; }
    }

    public class PortStatusEventArgs : EventArgs
    {
        public enum StatusType
        {
            Connected,
            Disconnected
        }

        public PortStatusEventArgs(StatusType status)
        {
            Status = status;
        }

        public StatusType Status { get; }
    }
}

namespace RJCP.IO.Ports
{
    public enum Handshake
    {
        None
    }

    public enum Parity
    {
        None
    }

    public enum StopBits
    {
        One
    }
}
