namespace NorroTec.Core.Model
{
    /// <summary>
    /// Plain holder for a show-agreements flag and an associated URL string.
    /// </summary>
    public class Agreements
    {
        public bool AgreementsShow { get; set; }
        public string URL { get; set; }
    }
}
