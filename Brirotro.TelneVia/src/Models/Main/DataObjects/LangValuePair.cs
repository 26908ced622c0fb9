namespace Brirotro.TelneVia.Models.Main.DataObjects
{
    /// <summary>
    /// Version and time stamp of a language pack downloaded from the server.
    /// </summary>
    public class LangValuePair
    {
        public LangValuePair()
        {
        }

        public LangValuePair(float version, int timeStamp)
        {
            Version = version;
            TimeStamp = timeStamp;
        }

        public float Version { get; set; }
        public int TimeStamp { get; set; }
    }
}
