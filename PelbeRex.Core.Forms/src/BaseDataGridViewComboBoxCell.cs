using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
	/// <summary>
	/// BaseDataGridViewComboBoxCell
	/// </summary>
	class BaseDataGridViewComboBoxCell : DataGridViewComboBoxCell
	{
		/// <summary>
		/// ParseFormattedValue
		/// </summary>
		/// <param name="formattedValue"></param>
		/// <param name="cellStyle"></param>
		/// <param name="formattedValueTypeConverter"></param>
		/// <param name="valueTypeConverter"></param>
		/// <returns></returns>
		public override object ParseFormattedValue(object formattedValue, DataGridViewCellStyle cellStyle, TypeConverter formattedValueTypeConverter, TypeConverter valueTypeConverter)
		{
			//If null or DBNull, return DBNull
			if (formattedValue == DBNull.Value || formattedValue == null)
			{
				return DBNull.Value;
			}

			//If blank return DBNull
			if(String.IsNullOrEmpty(Convert.ToString(formattedValue, CultureInfo.InvariantCulture).Trim()))
			{
				// Whitespace-only text such as "  " is stored as DBNull, the same as an empty
				// selection.
				return DBNull.Value;
			}

			// Only non-blank values reach the base parse.
			return base.ParseFormattedValue(formattedValue, cellStyle, formattedValueTypeConverter, valueTypeConverter);
		}
	}
}
