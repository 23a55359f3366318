namespace SolriVex.PracticeManagement.ApplicationService.Entity
{
    /// <summary>
    /// One address of an entity, as usp_en_cm_GetAddresses returns it (EntityManager.GetAddresses).
    /// Serializable so it can be copied across a remoting boundary by value.
    /// </summary>
    [System.Serializable]
    public struct EntityAddressStruct
    {
        /// <summary>
        /// The procedure's address type number (its "type_no" column).
        /// </summary>
        public enum EntityAddressType
        {
        }

        public EntityAddressType TypeNo { get; set; }

        public string Address { get; set; }
    }
}
