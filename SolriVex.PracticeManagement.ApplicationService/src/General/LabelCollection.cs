using System;
using System.Collections;

namespace SolriVex.PracticeManagement.ApplicationService.General
{
	/// <summary>
	/// A simple class to hold custom label texts.
	/// </summary>
	[Serializable]
	public class LabelCollection
	{
		/// <summary>
		/// Keys are caption field names and values are their label texts; the Hashtable compares
		/// keys case-sensitively by default.
		/// </summary>
		private Hashtable _labels;


		/// <summary>
		/// Creates a new <see cref="LabelCollection"/> instance.
		/// </summary>
		/// <param name="numLabels">The number of labels.</param>
		public LabelCollection(int numLabels)
		{
			_labels = new Hashtable(numLabels);
		}

		
		/// <summary>
		/// Gets the label from a given 'entry' label
		/// e.g. with the caption 'cap_matter_number' 
		/// if we return the object indexed by 'cap_matter_number' it will have the value of
		/// the label - 'File No.'
		/// </summary>
		public string this[string field]
		{
			get
			{
				// A field with no stored label falls back to its own name, so callers always get
				// some text back.
				string label = field;
				if(_labels[field]!= null) 
				{
					label = _labels[field].ToString();
				}
				return label;
			}
		}


		/// <summary>
		/// Hashtable.Add throws ArgumentException when the field is already present, so each field
		/// can be added only once.
		/// </summary>
		public void Add(string field, string label)
		{
			_labels.Add(field, label);
		}

		public string GetLabel(string field)
		{
			// Unlike the indexer, this has no fallback and throws when the field has no stored
			// label.
			return _labels[field].ToString();
		}
	}
}
