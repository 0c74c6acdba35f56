// Stand-in for the OPC UA client library (namespaces Opc.Ua / Opc.Ua.Client), in-process, for the tests:
// status codes, service results and their exception, diagnostics, with the members the plug-in calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Opc.Ua
{
    /// <summary>A 32-bit OPC UA status code: the top two bits are the severity (00 good, 01 uncertain, 1x bad).</summary>
    public struct StatusCode : IEquatable<StatusCode>
    {
        public StatusCode(uint code)
        {
            Code = code;
        }

        public uint Code { get; }

        public static bool IsGood(StatusCode code)
        {
            return (code.Code & 0xC0000000) == 0;
        }

        public static bool IsBad(StatusCode code)
        {
            return (code.Code & 0x80000000) != 0;
        }

        public static implicit operator StatusCode(uint code)
        {
            return new StatusCode(code);
        }

        public static explicit operator uint(StatusCode code)
        {
            return code.Code;
        }

        public static bool operator ==(StatusCode a, StatusCode b)
        {
            return a.Code == b.Code;
        }

        public static bool operator !=(StatusCode a, StatusCode b)
        {
            return a.Code != b.Code;
        }

        public bool Equals(StatusCode other)
        {
            return Code == other.Code;
        }

        public override bool Equals(object obj)
        {
            return obj is StatusCode other && Code == other.Code;
        }

        public override int GetHashCode()
        {
            return Code.GetHashCode();
        }

        public override string ToString()
        {
            return StatusCodes.GetName(Code);
        }
    }

    /// <summary>The status codes used here (values as in the OPC UA specification).</summary>
    public static class StatusCodes
    {
        public const uint Good = 0x00000000;
        public const uint BadUnexpectedError = 0x80010000;
        public const uint BadCertificateUntrusted = 0x801A0000;
        public const uint BadSessionClosed = 0x80260000;
        public const uint BadNodeIdInvalid = 0x80330000;
        public const uint BadNodeIdUnknown = 0x80340000;
        public const uint BadAttributeIdInvalid = 0x80350000;
        public const uint BadOutOfRange = 0x803C0000;
        public const uint BadTypeMismatch = 0x80740000;
        public const uint BadNotConnected = 0x808A0000;

        /// <summary>The name of a code listed above, else its hex value.</summary>
        public static string GetName(uint code)
        {
            foreach (FieldInfo field in typeof(StatusCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (field.IsLiteral && (uint)field.GetValue(null) == code)
                    return field.Name;
            }
            return string.Format("0x{0:X8}", code);
        }
    }

    public class ServiceResult
    {
        public ServiceResult(StatusCode code, string message = null)
        {
            StatusCode = code;
            Message = message;
        }

        public StatusCode StatusCode { get; }

        public string Message { get; }

        public static bool IsGood(ServiceResult result)
        {
            return result == null || StatusCode.IsGood(result.StatusCode);
        }

        public static bool IsBad(ServiceResult result)
        {
            return result != null && StatusCode.IsBad(result.StatusCode);
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Message) ? StatusCode.ToString() : StatusCode + ": " + Message;
        }
    }

    public class ServiceResultException : Exception
    {
        public ServiceResultException(ServiceResult result)
            : base(result == null ? StatusCodes.GetName(StatusCodes.BadUnexpectedError) : result.ToString())
        {
            Result = result ?? new ServiceResult(StatusCodes.BadUnexpectedError);
        }

        public ServiceResult Result { get; }

        public StatusCode StatusCode
        {
            get { return Result.StatusCode; }
        }

        /// <summary>The exception for the result of item <paramref name="index"/> of a service call.</summary>
        public static ServiceResultException Create(StatusCode code, int index, DiagnosticInfoCollection diagnosticInfos,
            IList<string> stringTable)
        {
            // Index, diagnostic infos and string table are all ignored in this stub, so the
            // exception carries only the bare code and no message. The library's version builds
            // its result from the diagnostic info at that index, when there is one.
            return new ServiceResultException(new ServiceResult(code));
        }

        public static ServiceResultException Create(uint code, string format, params object[] args)
        {
            string message = (args == null || args.Length == 0) ? format : string.Format(format, args);
            return new ServiceResultException(new ServiceResult(code, message));
        }
    }

    /// <summary>Diagnostics are never filled in here; the class exists for the collections the services return.</summary>
    public class DiagnosticInfo
    {
    }

    public class DiagnosticInfoCollection : List<DiagnosticInfo>
    {
    }

    [Flags]
    public enum DiagnosticsMasks : uint
    {
        None = 0,
        ServiceSymbolicId = 0x001,
        ServiceLocalizedText = 0x002,
        ServiceAdditionalInfo = 0x004,
        ServiceInnerStatusCode = 0x008,
        ServiceInnerDiagnostics = 0x010,
        ServiceAll = 0x01F,
        OperationSymbolicId = 0x020,
        OperationLocalizedText = 0x040,
        OperationAdditionalInfo = 0x080,
        OperationInnerStatusCode = 0x100,
        OperationInnerDiagnostics = 0x200,
        OperationAll = 0x3E0,
        All = 0x3FF
    }
}
