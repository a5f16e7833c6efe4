using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
	/// <summary>
	/// BaseDataGridViewTextBoxCell
	/// </summary>
	class BaseDataGridViewTextBoxCell : DataGridViewTextBoxCell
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
			string val;

			//If null or DBNull, return DBNull
			if (formattedValue == DBNull.Value || formattedValue == null)
			{
				return DBNull.Value;
			}

			//If blank return DBNull
			if (String.IsNullOrEmpty(Convert.ToString(formattedValue, CultureInfo.InvariantCulture).Trim()))
			{
				// Whitespace-only input becomes DBNull before the base parse is tried.
				return DBNull.Value;
			}

			//Call base
			object output = base.ParseFormattedValue(formattedValue, cellStyle, formattedValueTypeConverter, valueTypeConverter);

			if (output == DBNull.Value)
			{
				return DBNull.Value;
			}

			//Trim whitespace
			val = Convert.ToString(output, CultureInfo.CurrentCulture);

			if (String.IsNullOrEmpty(val))
			{
				return DBNull.Value;
			}

			return val.Trim();
		}
	}
}
