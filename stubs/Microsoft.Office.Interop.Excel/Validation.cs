// Stand-in: Excel's data validation of a range over ClosedXML's data validations (see README,
// stubs/).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public class Validation
    {
        private readonly CellRange m_Range;

        internal Validation(CellRange range)
        {
            m_Range = range;
        }

        /// <summary>
        /// Sets the rule for the cells of the range. Formula1 and Formula2 are Excel's: a list
        /// such as "=Range_Name" or "a,b,c", or the bounds of the condition.
        /// </summary>
        public void Add(XlDVType Type, [Optional] object AlertStyle, [Optional] object Operator, [Optional] object Formula1, [Optional] object Formula2)
        {
            IXLDataValidation validation = m_Range.XL.CreateDataValidation();

            switch (Type)
            {
                case XlDVType.xlValidateInputOnly:
                    validation.AllowedValues = XLAllowedValues.AnyValue;
                    break;
                case XlDVType.xlValidateWholeNumber:
                    validation.AllowedValues = XLAllowedValues.WholeNumber;
                    break;
                case XlDVType.xlValidateDecimal:
                    validation.AllowedValues = XLAllowedValues.Decimal;
                    break;
                case XlDVType.xlValidateList:
                    validation.AllowedValues = XLAllowedValues.List;
                    validation.InCellDropdown = true;
                    break;
                case XlDVType.xlValidateDate:
                    validation.AllowedValues = XLAllowedValues.Date;
                    break;
                case XlDVType.xlValidateTime:
                    validation.AllowedValues = XLAllowedValues.Time;
                    break;
                case XlDVType.xlValidateTextLength:
                    validation.AllowedValues = XLAllowedValues.TextLength;
                    break;
                case XlDVType.xlValidateCustom:
                    validation.AllowedValues = XLAllowedValues.Custom;
                    break;
            }

            if (IsGiven(AlertStyle))
            {
                switch ((XlDVAlertStyle)Convert.ToInt32(AlertStyle, CultureInfo.InvariantCulture))
                {
                    case XlDVAlertStyle.xlValidAlertWarning:
                        validation.ErrorStyle = XLErrorStyle.Warning;
                        break;
                    case XlDVAlertStyle.xlValidAlertInformation:
                        validation.ErrorStyle = XLErrorStyle.Information;
                        break;
                    default:
                        validation.ErrorStyle = XLErrorStyle.Stop;
                        break;
                }
            }

            if (IsGiven(Operator))
            {
                validation.Operator = ToOperator((XlFormatConditionOperator)Convert.ToInt32(Operator, CultureInfo.InvariantCulture));
            }

            if (Type == XlDVType.xlValidateList || Type == XlDVType.xlValidateCustom)
            {
                validation.Value = Formula(Formula1);
            }
            else if (IsGiven(Formula1))
            {
                validation.MinValue = Formula(Formula1);

                if (IsGiven(Formula2))
                {
                    validation.MaxValue = Formula(Formula2);
                }
            }
        }

        /// <summary>
        /// Removes the rules from the cells of the range; cells outside it keep theirs.
        /// </summary>
        public void Delete()
        {
            IXLWorksheet ws = m_Range.Worksheet.XL;

            foreach (IXLDataValidation validation in ws.DataValidations.ToList())
            {
                foreach (IXLRange range in validation.Ranges.Where(r => m_Range.Intersects(r.RangeAddress)).ToList())
                {
                    validation.RemoveRange(range);

                    foreach (IXLRange rest in this.Remainder(ws, range.RangeAddress))
                    {
                        validation.AddRange(rest);
                    }
                }
            }

            ws.DataValidations.Delete(v => !v.Ranges.Any());
        }

        /// <summary>
        /// The message shown when an entry breaks the rule of these cells.
        /// </summary>
        public string ErrorMessage
        {
            get { return this.Rules().Select(v => v.ErrorMessage).FirstOrDefault(); }
            // Unlike Excel, where setting the message leaves ShowError as it was, this setter also
            // turns on the showing of the message; it also changes each whole rule that touches
            // the range, including that rule's cells outside the range.
            set
            {
                foreach (IXLDataValidation validation in this.Rules())
                {
                    validation.ErrorMessage = value;
                    validation.ShowErrorMessage = true;
                }
            }
        }

        private IEnumerable<IXLDataValidation> Rules()
        {
            return m_Range.Worksheet.XL.DataValidations.Where(v => v.Ranges.Any(r => m_Range.Intersects(r.RangeAddress))).ToList();
        }

        /// <summary>
        /// The parts of a rectangle that lie outside this range: above, below, left and right.
        /// </summary>
        private IEnumerable<IXLRange> Remainder(IXLWorksheet ws, IXLRangeAddress address)
        {
            int r1 = address.FirstAddress.RowNumber;
            int c1 = address.FirstAddress.ColumnNumber;
            int r2 = address.LastAddress.RowNumber;
            int c2 = address.LastAddress.ColumnNumber;
            int top = Math.Max(r1, m_Range.Row);
            int bottom = Math.Min(r2, m_Range.LastRow);

            if (r1 < m_Range.Row)
            {
                yield return ws.Range(r1, c1, m_Range.Row - 1, c2);
            }

            if (r2 > m_Range.LastRow)
            {
                yield return ws.Range(m_Range.LastRow + 1, c1, r2, c2);
            }

            if (c1 < m_Range.Column)
            {
                yield return ws.Range(top, c1, bottom, m_Range.Column - 1);
            }

            if (c2 > m_Range.LastColumn)
            {
                yield return ws.Range(top, m_Range.LastColumn + 1, bottom, c2);
            }
        }

        private static bool IsGiven(object value)
        {
            return !(value == null || value is Missing);
        }

        private static string Formula(object value)
        {
            return IsGiven(value) ? Convert.ToString(value, CultureInfo.InvariantCulture).TrimStart('=') : null;
        }

        private static XLOperator ToOperator(XlFormatConditionOperator op)
        {
            switch (op)
            {
                case XlFormatConditionOperator.xlNotBetween:
                    return XLOperator.NotBetween;
                case XlFormatConditionOperator.xlEqual:
                    return XLOperator.EqualTo;
                case XlFormatConditionOperator.xlNotEqual:
                    return XLOperator.NotEqualTo;
                case XlFormatConditionOperator.xlGreater:
                    return XLOperator.GreaterThan;
                case XlFormatConditionOperator.xlLess:
                    return XLOperator.LessThan;
                case XlFormatConditionOperator.xlGreaterEqual:
                    return XLOperator.EqualOrGreaterThan;
                case XlFormatConditionOperator.xlLessEqual:
                    return XLOperator.EqualOrLessThan;
                default:
                    return XLOperator.Between;
            }
        }
    }
}
