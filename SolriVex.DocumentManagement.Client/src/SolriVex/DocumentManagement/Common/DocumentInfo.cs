/*
 * Holds the metadata for one stored document, such as identifiers, server and local paths,
 * extension, name and checksum, as a data contract that can be serialized and copied.
 * Serialization carries only the properties marked as data members. Clone copies every field,
 * including the two that have no property.
 */
using System;
using System.Runtime.Serialization;

namespace SolriVex.DocumentManagement.Common
{    
    [DataContract]
    public sealed class DocumentInfo : ICloneable
    {
        private int storageId;
        private string mnemonic;
        private string serverPath;
        private int folioNo;
        private int fileNo;
        private string fileInd;
        /// <summary>
        /// storageDate and hash have no property and no DataMember attribute, so serialization
        /// never carries them; only Clone passes them on.
        /// </summary>
        private DateTime storageDate;
        private string fileExtension;
        private string hash;
        private string localPath;
        /// <summary>
        /// DataContractSerializer creates instances without running this constructor, so these
        /// defaults apply only to objects built in code; a deserialized object whose payload lacks
        /// FileName keeps it null.
        /// </summary>
        public DocumentInfo()
        {
            ClientWebAccess = false;
            FileName = "";
        }

        [DataMember]
        public string FileExtension
        {
            get { return fileExtension; }
            set { fileExtension = value; }
        }

        [DataMember]
        public string FileInd
        {
            get { return fileInd; }
            set { fileInd = value; }
        }

        [DataMember]
        public int FileNo
        {
            get { return fileNo; }
            set { fileNo = value; }
        }

        [DataMember]
        public int FolioNo
        {
            get { return folioNo; }
            set { folioNo = value; }
        }

        [DataMember]
        public int StorageId
        {
            get { return storageId; }
            set { storageId = value; }
        }

        [DataMember]
        public string Mnemonic
        {
            get { return mnemonic; }
            set { mnemonic = value; }
        }

        [DataMember]
        public string ServerPath
        {
            get { return serverPath; }
            set { serverPath = value; }
        }

        [DataMember]
        public string LocalPath
        {
            get { return localPath; }
            set { localPath = value; }
        } 

        [DataMember]
        public bool ClientWebAccess { get; set; }

        [DataMember]
        public string FileName { get; set; }


        [DataMember]
        public string FileCheckSum { get; set; }

        
        /// <summary>
        /// Returns the new instance typed as object, so callers must cast it back. Every copied
        /// value is a string, int, bool or DateTime, so the copy shares no mutable state with the
        /// source.
        /// </summary>
        public object Clone()
        {
            return new DocumentInfo
            {
                fileInd = fileInd ,
                fileNo = fileNo ,
                folioNo = folioNo ,
                mnemonic = mnemonic ,
                fileExtension = fileExtension,
                storageDate = storageDate,
                storageId = storageId,
                serverPath = serverPath,
                hash = hash,                
                localPath = localPath,
                ClientWebAccess = ClientWebAccess,
                FileName = FileName,
                FileCheckSum = FileCheckSum
            };
        }
    }
}
