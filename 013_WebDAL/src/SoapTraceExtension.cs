using System;
using System.IO;
using System.Text;
using System.Web.Services.Protocols;

namespace WebDAL
{
    /// <summary>
    /// Writes every outgoing SOAP request and every incoming SOAP response through Log, once
    /// SAPConnection.Init has registered the extension. Without a Log the messages pass unchanged.
    /// </summary>
    public class SoapTraceExtension : SoapExtension
    {
        public static Action<string, string> Log { get; set; }

        private Stream _oldStream;
        private Stream _newStream;

        public override Stream ChainStream(Stream stream)
        {
            _oldStream = stream;
            _newStream = new MemoryStream();
            return _newStream;
        }

        public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute)
        {
            return null;
        }

        public override object GetInitializer(Type serviceType)
        {
            return null;
        }

        public override void Initialize(object initializer)
        {
        }

        public override void ProcessMessage(SoapMessage message)
        {
            switch (message.Stage)
            {
                case SoapMessageStage.AfterSerialize:
                    // The request was written to _newStream; log it and pass it on to the wire.
                    _newStream.Position = 0;
                    WriteLog("SoapRequest " + message.Url, _newStream);
                    _newStream.Position = 0;
                    _newStream.CopyTo(_oldStream);
                    break;
                case SoapMessageStage.BeforeDeserialize:
                    // The response is copied off the wire first, so it can be logged and then read.
                    _oldStream.CopyTo(_newStream);
                    _newStream.Position = 0;
                    WriteLog("SoapResponse " + message.Url, _newStream);
                    _newStream.Position = 0;
                    break;
            }
        }

        private static void WriteLog(string typ, Stream stream)
        {
            Action<string, string> log = Log;
            if (log != null)
            {
                log(typ, new StreamReader(stream, Encoding.UTF8).ReadToEnd());
            }
        }
    }
}
