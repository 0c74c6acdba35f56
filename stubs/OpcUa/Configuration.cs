// Stand-in for the OPC UA client library (namespaces Opc.Ua / Opc.Ua.Client), in-process, for the tests:
// application and endpoint configuration, certificates and user identity. They are only carried: there is no
// network, no secure channel and no certificate here; the session needs only the endpoint's URL.
using System;
using System.Threading.Tasks;

namespace Opc.Ua
{
    public enum ApplicationType
    {
        Server = 0,
        Client = 1,
        ClientAndServer = 2,
        DiscoveryServer = 3
    }

    public class ApplicationConfiguration
    {
        public string ApplicationName { get; set; }

        public ApplicationType ApplicationType { get; set; }

        public SecurityConfiguration SecurityConfiguration { get; set; }

        public TransportQuotas TransportQuotas { get; set; }

        public ClientConfiguration ClientConfiguration { get; set; }

        public CertificateValidator CertificateValidator { get; } = new CertificateValidator();

        /// <summary>
        /// Returns at once without checking anything, unlike the OPC UA library, whose Validate
        /// checks the configuration and can throw when a part is missing or invalid.
        /// </summary>
        public Task Validate(ApplicationType applicationType)
        {
            return Task.CompletedTask;
        }
    }

    public class SecurityConfiguration
    {
        public CertificateIdentifier ApplicationCertificate { get; set; }

        public bool AutoAcceptUntrustedCertificates { get; set; }
    }

    public class CertificateIdentifier
    {
    }

    public class TransportQuotas
    {
        public int OperationTimeout { get; set; }
    }

    public class ClientConfiguration
    {
        public int DefaultSessionTimeout { get; set; }
    }

    public delegate void CertificateValidationEventHandler(CertificateValidator sender, CertificateValidationEventArgs e);

    public class CertificateValidationEventArgs : EventArgs
    {
        public CertificateValidationEventArgs(ServiceResult error)
        {
            Error = error;
        }

        public ServiceResult Error { get; }

        public bool Accept { get; set; }
    }

    public class CertificateValidator
    {
        // Never raised: there are no certificates here.
#pragma warning disable CS0067
        public event CertificateValidationEventHandler CertificateValidation;
#pragma warning restore CS0067
    }

    public class EndpointDescription
    {
        public EndpointDescription(string endpointUrl)
        {
            EndpointUrl = endpointUrl;
        }

        public string EndpointUrl { get; }
    }

    public class EndpointConfiguration
    {
        public int OperationTimeout { get; set; }

        public static EndpointConfiguration Create(ApplicationConfiguration applicationConfiguration)
        {
            EndpointConfiguration configuration = new EndpointConfiguration();
            configuration.OperationTimeout = 120000;
            if (applicationConfiguration != null && applicationConfiguration.TransportQuotas != null)
                configuration.OperationTimeout = applicationConfiguration.TransportQuotas.OperationTimeout;
            return configuration;
        }
    }

    public class ConfiguredEndpointCollection
    {
    }

    public class ConfiguredEndpoint
    {
        public ConfiguredEndpoint(ConfiguredEndpointCollection collection, EndpointDescription description,
            EndpointConfiguration configuration = null)
        {
            // The collection is ignored and a missing configuration stays null, whereas the
            // library's ConfiguredEndpoint keeps the collection and fills in a default
            // configuration.
            Description = description;
            Configuration = configuration;
        }

        public EndpointDescription Description { get; }

        public EndpointConfiguration Configuration { get; }

        public string EndpointUrl
        {
            get { return Description == null ? null : Description.EndpointUrl; }
        }
    }

    public interface IUserIdentity
    {
        string DisplayName { get; }
    }

    /// <summary>A user name and password; accepted as given (the in-process server checks no identity).</summary>
    public class UserIdentity : IUserIdentity
    {
        public UserIdentity(string userName, string password)
        {
            DisplayName = userName;
            Password = password;
        }

        public string DisplayName { get; }

        public string Password { get; }
    }
}
