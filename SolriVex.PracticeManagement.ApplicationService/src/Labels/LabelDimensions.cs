/*
 * Holds the layout and font settings for a sheet of labels as plain read/write properties over
 * private fields. The setters do no checking, so any int or string is accepted. The Serializable
 * attribute lets an instance be serialized, for example when the remotable LabelManager returns
 * one.
 */
using System;

namespace SolriVex.PracticeManagement.ApplicationService.Labels
{
	[Serializable]
	public class LabelDimensions
	{
		private int _topMargin;
		private int _sideMargin;
		private int _height;
		private int _width;
		private int _horizontalPitch;
		private int _verticalPitch;
        private int _numberAcross;
		private int _numberDown;
		private string _labelFont;
        private int _labelFontSize;

		/// <summary>
		/// These defaults are what LabelManager.GetLabelDimensions returns when the stored
		/// procedure yields no row. They also survive for any group of settings whose stored string
		/// is empty.
		/// </summary>
		public LabelDimensions()
		{
			_topMargin = 15;
			_sideMargin = 7;
			_height = 38;
			_width = 63;
			// Vertical pitch defaults to the same 38 as Height, while horizontal pitch is 66,
			// which is 3 more than the 63 Width.
			_verticalPitch = 38;
			_horizontalPitch = 66;
			_numberAcross = 3;
			_numberDown = 7;
			_labelFont = "Arial"; 
            _labelFontSize = 16;
		}

		public int TopMargin
		{
			get{ return _topMargin; }
			set{ _topMargin = value; }
		}

		public int SideMargin
		{
			get{ return _sideMargin; }
			set{ _sideMargin = value; }
		}

		public int Height
		{
			get{ return _height; }
			set{ _height = value; }
		}

		public int Width
		{
			get{ return _width; }
			set{ _width = value; }
		}

		public int HorizontalPitch
		{
			get{ return _horizontalPitch; }
			set{ _horizontalPitch = value; }
		}

		public int VerticalPitch
		{
			get{ return _verticalPitch; }
			set{ _verticalPitch = value; }
		}

		public int NumberAcross
		{
			get{ return _numberAcross; }
			set{ _numberAcross = value; }
		}

		public int NumberDown
		{
			get{ return _numberDown; }
			set{ _numberDown = value; }
		}

		public string LabelFont
		{
			get{ return _labelFont; }
			set{ _labelFont = value; }
		}

        public int LabelFontSize
        {
            get{ return _labelFontSize; }
            set{ _labelFontSize = value; }
        }
	}
}
