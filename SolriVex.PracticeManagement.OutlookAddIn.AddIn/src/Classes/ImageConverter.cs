/*
 * Turns a System.Drawing.Image into an OLE IPictureDisp and converts FileInd values to and from
 * display descriptions and one-letter codes. The two image classes derive from AxHost only so they
 * can reach its protected static GetIPictureDispFromPicture. They are never instantiated and hold
 * no state. FileIndHelper is a set of stateless switch tables. DescriptionToCharacter chains two
 * of them, so an unrecognised description falls through to Unknown and then to an empty string.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using stdole;

namespace SolriVex.PracticeManagement.OutlookAddIn.AddIn.Classes
{
    /// <summary>
    /// Converts an Image into an stdole.IPictureDisp (OLE IUnknown) object that can then be used
    /// anywhere that .NET compatibility is required.
    /// </summary>
    public sealed class StdOleImageConverter : System.Windows.Forms.AxHost
    {
        /// <summary>
        /// AxHost has no parameterless constructor, so one must be chained; being private, it keeps
        /// callers on the static Convert method.
        /// </summary>
        private StdOleImageConverter() : base(null)
        {
            // Never called because we are private to this class!
        }

        /// <summary>
        /// The conversion function, sets up AxHost, calls it, and returns the OLE
        /// object within.
        /// </summary>
        /// <param name="img">The image to convert.</param>
        /// <returns>An stdole IPictureDisp.</returns>
        public static stdole.IPictureDisp Convert(System.Drawing.Image img)
        {
            // GetIPictureDispFromPicture returns object, so the cast to IPictureDisp is needed
            // before Office can take the result.
            return (stdole.IPictureDisp)System.Windows.Forms.AxHost.GetIPictureDispFromPicture(img);
        }

    }

    public static class FileIndHelper
    {
        /// <summary>
        /// Returns the display text for each of the seven named kinds; Unknown (and None, which has
        /// the same value) or any cast integer outside 1–7 gives an empty string.
        /// </summary>
        public static string FileIndToDescription(Classes.FileInd ind)
        {
            switch (ind)
            {
                case Classes.FileInd.Matter:
                    return "Matter";
                case Classes.FileInd.Request:
                    return "Request";
                case Classes.FileInd.Entity:
                    return "Entity";
                case Classes.FileInd.Employee:
                    return "Employee";
                case Classes.FileInd.SubjectFile:
                    return "Subject File";
                case Classes.FileInd.TechLibrary:
                    return "Tech Library";
                case Classes.FileInd.NewClientEnquiry:
                    return "New Client";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Inverse of FileIndToDescription. Matching is exact and case-sensitive, so "matter" or
        /// "Matter " gives Unknown, as does null.
        /// </summary>
        public static Classes.FileInd FileIndFromDescription(string description)
        {
            switch (description)
            {
                case "Matter":
                    return Classes.FileInd.Matter;
                case "Request":
                    return Classes.FileInd.Request;
                case "Entity":
                    return Classes.FileInd.Entity;
                case "Employee":
                    return Classes.FileInd.Employee;
                case "Subject File":
                    return Classes.FileInd.SubjectFile;
                case "Tech Library":
                    return Classes.FileInd.TechLibrary;
                case "New Client":
                    return Classes.FileInd.NewClientEnquiry;
                default:
                    return Classes.FileInd.Unknown;
            }
        }

        /// <summary>
        /// The letters do not all follow the names, for example Entity is "C" and Employee is "P";
        /// CharacterToDescription must use the same pairs.
        /// </summary>
        public static string FileIndToCharacter(Classes.FileInd ind)
        {
            switch (ind)
            {
                case Classes.FileInd.Matter:
                    return "M";
                case Classes.FileInd.Request:
                    return "R";
                case Classes.FileInd.Entity:
                    return "C";
                case Classes.FileInd.Employee:
                    return "P";
                case Classes.FileInd.SubjectFile:
                    return "S";
                case Classes.FileInd.TechLibrary:
                    return "L";
                case Classes.FileInd.NewClientEnquiry:
                    return "Q";
                default:
                    return "";
            }

        }

        /// <summary>
        /// Accepts only the seven upper-case letters that FileIndToCharacter produces; "c" or ""
        /// gives an empty string.
        /// </summary>
        public static string CharacterToDescription(string character)
        {
            switch (character)
            {
                case "M":
                    return "Matter";
                case "R":
                    return "Request";
                case "C":
                    return "Entity";
                case "P":
                    return "Employee";
                case "S":
                    return "Subject File";
                case "L":
                    return "Tech Library";
                case "Q":
                    return "New Client";
                default:
                    return "";
            }

        }

        /// <summary>
        /// Example: "Subject File" becomes SubjectFile, then "S"; "Foo" becomes Unknown, then "".
        /// </summary>
        public static string DescriptionToCharacter(string description)
        {
            return FileIndToCharacter(FileIndFromDescription(description));
        }

    }

    public sealed class ConvertImage : System.Windows.Forms.AxHost
    {
        private ConvertImage() : base(null)
        {
            // Never called because we are private to this class!
        }

        /// <summary>
        /// Same conversion as StdOleImageConverter.Convert.
        /// </summary>
        public static stdole.IPictureDisp Convert(System.Drawing.Image image)
        {
            return (stdole.IPictureDisp)System.Windows.Forms.AxHost.GetIPictureDispFromPicture(image);
        }
    }

    /// <summary>
    /// Unknown is 0 and None shares that value, so a switch cannot tell them apart; Matter follows
    /// as 1 through NewClientEnquiry as 7.
    /// </summary>
    public enum FileInd
    {
        Unknown,
        None = Unknown,
        Matter,
        Request,
        Entity,
        Employee,
        SubjectFile,
        TechLibrary,
        NewClientEnquiry
    } ;

}
