namespace Common
{
    /// <summary>
    /// The address of a service endpoint: Domain, then the user part, the base path and the
    /// endpoint suffix.
    /// </summary>
    public abstract class ServiceUriBase
    {
        private string m_FirstPart;
        private string m_BaseUri;
        private string m_EndpointSuffix;

        public abstract string Domain { get; set; }

        public abstract string BaseUriStaticPart { get; set; }

        protected void InitializeFirstPart(string firstPart)
        {
            this.m_FirstPart = firstPart;
        }

        protected void InitializeBaseUri(string baseUri)
        {
            this.m_BaseUri = baseUri;
        }

        protected void InitializeEndpointSuffix(string endpointSuffix)
        {
            this.m_EndpointSuffix = endpointSuffix;
        }

        public override string ToString()
        {
            return this.Domain + this.m_FirstPart + "/" + this.m_BaseUri + (this.m_EndpointSuffix != null ? "/" + this.m_EndpointSuffix : string.Empty);
        }
    }
}
