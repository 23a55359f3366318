// Stand-in for one user property of the Microsoft Outlook COM interop assembly (Microsoft.Office.Interop.Outlook):
// a name and value held by its in-memory collection. Only the members the callers use.
namespace Microsoft.Office.Interop.Outlook
{
    public class UserProperty : System.MarshalByRefObject
    {
        private readonly UserProperties _owner;

        internal UserProperty(UserProperties owner, string name)
        {
            _owner = owner;
            Name = name;
        }

        internal string Name { get; }

        public object Value { get; set; }

        public void Delete()
        {
            _owner.Remove(this);
        }
    }
}
