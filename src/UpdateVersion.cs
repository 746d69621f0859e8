namespace TELTATRO.ActivationCommonKit
{
    /// <summary>
    /// A product version as it is sent to and returned by the activation and updates servers.
    /// </summary>
    public class UpdateVersion
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
        public int Revision { get; set; }
    }
}
