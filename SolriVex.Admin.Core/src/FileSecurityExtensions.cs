using System;
using System.Collections.Generic;
using System.Security.AccessControl;

namespace SolriVex.Admin.Core
{
    public static class FileSecurityExtensions
    {
        /// <summary>
        /// Canonicalizes the specified discretionary access. 
        /// The discretionary ACL is revised, ordering all discretionary ACEs as follow:
        /// - Explicit denied access rules (Non-Inherited)
        /// - Explicit denied object access rules (Non-Inherited)
        /// - Explicit allowed access rules (Non-Inherited)
        /// - Explicit allowed object access rules (Non-Inherited)
        /// - Inherited access rules (in their existing order)
        /// If the specified ObjectSecurity is already canonical, nothing is done.
        /// </summary>
        /// <param name="objectSecurity"></param>
        /// <exception cref="System.ArgumentNullException" />
        public static void CanonicalizeDacl(this NativeObjectSecurity objectSecurity)
        {
            if (objectSecurity == null) { throw new ArgumentNullException("objectSecurity"); }
            // Already canonical rules are left as they are, so the descriptor is not rewritten.
            if (objectSecurity.AreAccessRulesCanonical) { return; }

            // Works on a raw copy of only the access section, so owner, group and audit data are
            // not touched.
            var security = new RawSecurityDescriptor(objectSecurity.GetSecurityDescriptorSddlForm(AccessControlSections.Access));

            var denied = new List<CommonAce>();
            var deniedObject = new List<CommonAce>();
            var inheritedAces = new List<CommonAce>();
            var allowed = new List<CommonAce>();
            var allowedObject = new List<CommonAce>();

            var iter = security.DiscretionaryAcl.GetEnumerator();
            while (iter.MoveNext())
            {
                // The cast assumes every entry is a CommonAce; any other ACE type throws
                // InvalidCastException here.
                var ace = (CommonAce)iter.Current;

                // Inherited entries keep their relative order and always go last, whatever their
                // type.
                if ((ace.AceFlags & AceFlags.Inherited) == AceFlags.Inherited)
                {
                    inheritedAces.Add(ace);
                    continue;
                }

                // Types outside these four, such as callback or audit entries, land in no list and
                // are dropped.
                switch (ace.AceType)
                {
                    case AceType.AccessAllowed:
                        allowed.Add(ace);
                        break;
                    case AceType.AccessDenied:
                        denied.Add(ace);
                        break;
                    case AceType.AccessAllowedObject:
                        allowedObject.Add(ace);
                        break;
                    case AceType.AccessDeniedObject:
                        deniedObject.Add(ace);
                        break;
                }
            }

            int aceIndex = 0;
            // The capacity only sizes the list; the entry count is decided by the inserts below.
            var newDacl = new RawAcl(security.DiscretionaryAcl.Revision, security.DiscretionaryAcl.Count);
            denied.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            deniedObject.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            allowed.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            allowedObject.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            inheritedAces.ForEach(x => newDacl.InsertAce(aceIndex++, x));

            // If any entry was dropped by the switch, the counts differ and the method returns
            // without changing anything, so rules are never lost.
            if (aceIndex != security.DiscretionaryAcl.Count) { return; }

            security.DiscretionaryAcl = newDacl;

            // Writes back only the access section; the caller must still persist the security
            // object to the file.
            objectSecurity.SetSecurityDescriptorSddlForm(security.GetSddlForm(AccessControlSections.Access), AccessControlSections.Access);
        }
    }
}
