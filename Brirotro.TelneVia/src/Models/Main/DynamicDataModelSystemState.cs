namespace Brirotro.TelneVia.Models.Main
{
    /// <summary>DynamicDataModelSystemState dynamic model
    /// State of the add-in while it runs.
    /// </summary>
    public class DynamicDataModelSystemState
    {
        //Singleton
        public static DynamicDataModelSystemState Instance { get { return instance; } }
        private static DynamicDataModelSystemState instance = new DynamicDataModelSystemState();

        /// <summary>
        /// Whether the Cryptshare server of the entered URL answered.
        /// </summary>
        public bool ServerAvailability { get; set; }
    }
}
