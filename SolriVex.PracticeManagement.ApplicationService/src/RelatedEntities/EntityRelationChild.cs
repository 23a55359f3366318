namespace SolriVex.PracticeManagement.ApplicationService.RelatedEntities
{
    /// <summary>
    /// A child entity of a relationship, as RelatedEntitiesManager.GetChildEntities reads it.
    /// Serializable so instances can be copied across a remoting boundary by value.
    /// </summary>
    [System.Serializable]
    public class EntityRelationChild
    {
        public string EntityId { get; set; }

        public string EntityName { get; set; }

        public bool HasChildren { get; set; }

        public string ReasonCode { get; set; }

        public string ReasonDescription { get; set; }
    }
}
