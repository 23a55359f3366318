/*
 * Holds a list of sign tag anchors for one witness.
 */
using System.Collections.Generic;

namespace PelvaNix.SignIt.Client.Models
{
    public class Witness
    {
        public List<SignTagAnchor> SignTagAnchors { get; set; }
    }
}
