using System;
using System.IO;
using System.Xml.Serialization;
using SolriVex.PracticeManagement.DataSets;

namespace SolriVex.PracticeManagement.ApplicationService.Parameters
{
    /// <summary>
    /// A setting kept in one parameter row, whose type and code the subclass names: properties
    /// marked [XmlIgnore] read and write the row's own columns (ParamDS.Parameters[0]), the other
    /// public properties are stored together as XML in the row's par_details7.
    /// </summary>
    [Serializable]
    public abstract class ExtensibleParameter
    {
        protected ParametersDataSet ParamDS { get; private set; }

        protected abstract string DefaultParType { get; }
        protected abstract string DefaultParCode { get; }
        protected abstract string DefaultParDescription { get; }

        /// <summary>The parameter's description text.</summary>
        [XmlIgnore]
        public string Narrative => ParamDS.Parameters[0].Par_Descript;

        /// <summary>
        /// Reads the setting from its parameter row; with no row yet, a new one (not saved until
        /// Save) holds the subclass's defaults.
        /// </summary>
        public static T FromDatabase<T>(string userId) where T : ExtensibleParameter
        {
            var parameter = Activator.CreateInstance<T>();
            var parametersManager = new ParametersManager();
            var ds = parametersManager.SearchByParTypeAndCode(parameter.DefaultParType, parameter.DefaultParCode);
            if (ds.Parameters.Count == 0)
            {
                ds = parametersManager.GetNewParameterRecord();
                var row = ds.Parameters[0];
                row.Par_Type = parameter.DefaultParType;
                row.Par_Code = parameter.DefaultParCode;
                row.Par_Descript = parameter.DefaultParDescription;
                row.par_act_usr = userId;
            }
            else if (!ds.Parameters[0].Ispar_details7Null() && ds.Parameters[0].par_details7 != "")
            {
                parameter = (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(ds.Parameters[0].par_details7));
            }
            parameter.ParamDS = ds;
            return parameter;
        }

        /// <summary>Writes the setting back to its parameter row, adding the row if it is new.</summary>
        public void Save(string userId)
        {
            var xml = new StringWriter();
            new XmlSerializer(GetType()).Serialize(xml, this);
            ParamDS.Parameters[0].par_details7 = xml.ToString();
            ParamDS.Parameters[0].par_act_usr = userId;
            ParamDS = new ParametersManager().UpdateSingleParameterRecord(ParamDS);
        }
    }
}
