using weldaVo.IWInterfaces;

namespace weldaVo.iwObjects
{
    /// <summary>
    /// One e-mail of a rename request: its id, the name it came with, and the name the user gives
    /// it (the initial name until the user changes it).
    /// </summary>
    public class WEmailRenameData : IWEmailRenameData
    {
        public WEmailRenameData(string id, string initialValue)
        {
            ID = id;
            InitialValue = initialValue;
            CurrentValue = initialValue;
        }

        public string ID { get; set; }

        public string InitialValue { get; set; }

        public string CurrentValue { get; set; }
    }
}
