// Stand-in for the OPC UA client library (namespaces Opc.Ua / Opc.Ua.Client), in-process, for the tests:
// values, the read/write request and response types, and the response checks of ClientBase.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Opc.Ua
{
    public struct Variant
    {
        public Variant(object value)
        {
            Value = value;
        }

        public object Value { get; }

        public static implicit operator Variant(double value)
        {
            return new Variant(value);
        }

        public override string ToString()
        {
            return Value == null ? string.Empty : Value.ToString();
        }
    }

    /// <summary>A value with its status (Good by default) and time stamps. Value and WrappedValue are one value.</summary>
    public class DataValue
    {
        public DataValue()
        {
        }

        public DataValue(Variant value)
        {
            WrappedValue = value;
        }

        public Variant WrappedValue { get; set; }

        public object Value
        {
            get { return WrappedValue.Value; }
            set { WrappedValue = new Variant(value); }
        }

        public StatusCode StatusCode { get; set; }

        public DateTime SourceTimestamp { get; set; }

        public DateTime ServerTimestamp { get; set; }

        public override string ToString()
        {
            return WrappedValue.ToString();
        }
    }

    public class DataValueCollection : List<DataValue>
    {
    }

    public class StatusCodeCollection : List<StatusCode>
    {
    }

    public class StringCollection : List<string>
    {
    }

    public static class Attributes
    {
        public const uint Value = 13;
    }

    public enum TimestampsToReturn
    {
        Source = 0,
        Server = 1,
        Both = 2,
        Neither = 3
    }

    public class WriteValue
    {
        public NodeId NodeId { get; set; }

        public uint AttributeId { get; set; }

        public DataValue Value { get; set; } = new DataValue();
    }

    public class WriteValueCollection : List<WriteValue>
    {
    }

    public class ReadValueId
    {
        public NodeId NodeId { get; set; }

        public uint AttributeId { get; set; }
    }

    public class ReadValueIdCollection : List<ReadValueId>
    {
    }

    public class RequestHeader
    {
        public DateTime Timestamp { get; set; }

        public uint TimeoutHint { get; set; }

        public uint ReturnDiagnostics { get; set; }
    }

    public class ResponseHeader
    {
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;

        public StatusCode ServiceResult { get; set; }

        public StringCollection StringTable { get; set; } = new StringCollection();
    }

    /// <summary>The value a data-change notification carries (MonitoredItemNotificationEventArgs.NotificationValue).</summary>
    public class MonitoredItemNotification
    {
        public DataValue Value { get; set; }
    }

    /// <summary>The checks a client makes on a service response.</summary>
    public static class ClientBase
    {
        /// <summary>Throws unless the response has one result per request item.</summary>
        public static void ValidateResponse(IList response, IList request)
        {
            if (response == null || request == null || response.Count != request.Count)
            {
                throw new ServiceResultException(new ServiceResult(StatusCodes.BadUnexpectedError,
                    "The response does not have one result per request item."));
            }
        }

        /// <summary>Throws if there are diagnostics, but not one per request item.</summary>
        public static void ValidateDiagnosticInfos(DiagnosticInfoCollection response, IList request)
        {
            if (response != null && response.Count > 0 && (request == null || response.Count != request.Count))
            {
                throw new ServiceResultException(new ServiceResult(StatusCodes.BadUnexpectedError,
                    "The response does not have one diagnostic per request item."));
            }
        }

        public static ServiceResult GetResult(StatusCode statusCode, int index, DiagnosticInfoCollection diagnosticInfos,
            ResponseHeader responseHeader)
        {
            return new ServiceResult(statusCode);
        }
    }
}
