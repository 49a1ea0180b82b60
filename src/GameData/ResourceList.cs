using CodeStage.AntiCheat.ObscuredTypes;

namespace GameData
{
    /// <summary>
    /// Amounts are kept in ObscuredInt so they are not held as plain ints in memory.
    /// </summary>
    public class ResourceList
    {

        //Collection of all 6 resources
        public ResourceList()
        {
        }

        //Simple enum-array based implementation.
        private ObscuredInt[] _contents = new ObscuredInt[6];
        //Return the amount of the resource is 
        //in the data object.
        public int this[ResourceCurrency resource]
        {
            get
            {
                // The currency value is the array index, so it must fall within 0 to 5.
                return _contents[(int)resource];
            }
            set
            {
                _contents[(int)resource] = value;
            }

        }

        public bool HasValue( ResourceCurrency currency ) {
            return this[ currency ] != 0;
        }
    }
}
