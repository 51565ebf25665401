/*
 * Models one row of a bindable search-criteria tree. A row with a critId is a criterion with a
 * type, an operator and from/to values. A row without one gets neutral defaults (false, empty or
 * the current time) from most computed properties. Assigning Operators is the central step: it
 * decides between single-value and range mode from the operator symbol, then raises change
 * notifications for every dependent property, so bound views re-read which inputs are shown,
 * read-only or blank.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BelteNex.Services.ModelClasses
{
    /// <summary>
    /// Marked serializable because SavedQueries.SavedQueryDetails, itself serializable, holds a
    /// list of these rows.
    /// </summary>
    [Serializable]
    public class CriteriaTree : INotifyPropertyChanged
    {
        private string _value = string.Empty;
        private Oplist _operator;
        private bool _multipleCalenders = false;
        private string _toValue = string.Empty;
        /// <summary>
        /// Starts true, so a row stays in single-value mode until Operators receives the
        /// "&gt;=&lt;=" symbol.
        /// </summary>
        private bool _isUnaryOpt = true;
        /// <summary>
        /// Both date fields default to the time the row was constructed.
        /// </summary>
        private DateTime _toDateValue = DateTime.Now;
        private DateTime _fromDateValue = DateTime.Now;
        private bool _isFromActive = true;
        private bool _isDatePickerEnabled = true;
        private string _keyBoardType;
        private string _critName;

        public string critId { get; set; }
        public string critName
        {
            get => _critName;
            set
            {
                // Each assignment, including through CritName, swaps the HTML arrow-image fragment
                // for "->" so labels show plain text; a null value throws here.
                _critName = value.Replace(" <img src='Images/Others/icon_arrow.gif' width='10' height='7'> ", "->");
            }
        }
        public string critType { get; set; }
        public bool isDropDown { get; set; }
        public bool isAjax { get; set; }
        public string parentCritId { get; set; }
        public bool isSelectable { get; set; }
        public int sort { get; set; }
        public string critValue { get; set; }
        public string PicklistID { get; set; }
        public string ToPicklistID { get; set; }

        /// <summary>
        /// True only for criterion rows whose input is fixed and whose operator still expects a
        /// value.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                if (critId == null || _operator == null) return false;
                // Parsed as (A && B) ? C : true. Plain types skip the first test and give true. A
                // "number" ajax field gives C = true. A non-ajax "string" dropdown gives C =
                // false. A "string" ajax field fails B and gives true.
                bool rtnVal = (isDropDown || isAjax || critType.ToLower().Equals("boolean")) && (!critType.ToLower().Equals("string") || !isAjax) ? (critType.ToLower().Equals("number") && isAjax) : true;
                string oprVal = _operator.OperatorSymbol;
                // True for isempty, isfilled, isnull, isnotnull, =true and =false, the operators
                // that need no typed value; the same test recurs in IsPicker and Value.
                bool takesNoValue = !(!oprVal.Equals("isempty") && !oprVal.Equals("isfilled") && !oprVal.Equals("isnull") && !oprVal.Equals("isnotnull") && !oprVal.Equals("=true")) || oprVal.Equals("=false");
                return rtnVal && !takesNoValue;
            }
        }

        /// <summary>
        /// Shows a picker for dropdown or ajax criteria unless the operator needs no value.
        /// </summary>
        public bool IsPicker
        {
            get
            {
                if (critId == null || _operator == null) return false;
                bool rtnVal = isDropDown || isAjax;
                string oprVal = _operator.OperatorSymbol;
                bool takesNoValue = !(!oprVal.Equals("isempty") && !oprVal.Equals("isfilled") && !oprVal.Equals("isnull") && !oprVal.Equals("isnotnull") && !oprVal.Equals("=true")) || oprVal.Equals("=false");
                return rtnVal && !takesNoValue;
            }
        }

        /// <summary>
        /// Matches critType "boolean" case-sensitively, while IsReadOnly lowercases before
        /// comparing.
        /// </summary>
        public bool IsBoolean => critId == null ? false : (critType == "boolean" ? true : false);

        public string CritName
        {
            get
            {
                return critName;
            }
            set
            {
                if (critName != value)
                {
                    critName = value;
                    // Notifies under the lowercase name "critName", not "CritName".
                    RaisedOnPropertyChanged("critName");
                }
            }
        }

        public string Value
        {
            get
            {
                // For value-less operators the stored _value is hidden but kept, so switching back
                // to a value operator shows it again.
                if (critId == null || _operator == null) return string.Empty;
                string oprVal = _operator.OperatorSymbol;
                bool takesNoValue = !(!oprVal.Equals("isempty") && !oprVal.Equals("isfilled") && !oprVal.Equals("isnull") && !oprVal.Equals("isnotnull") && !oprVal.Equals("=true")) || oprVal.Equals("=false");
                if (takesNoValue)
                {
                    return string.Empty;
                }
                return _value;
            }
            set
            {
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }
        public string groupTitle { get; set; }
        public string groupID { get; set; }
        /// <summary>
        /// A row with no critId that is not selectable counts as a logical-operator row.
        /// </summary>
        public bool IsLogicalOpt => !isSelectable && critId == null;
        public bool IsNotLogicalOpt => !IsLogicalOpt;
        public string ToValue
        {
            get => _toValue;
            set
            {
                _toValue = value;
                OnPropertyChanged(nameof(ToValue));
            }
        }
        public string OperatorText => _operator?.OperatorName;

        /// <summary>
        /// For criterion rows exactly one of IsUnaryOpt, IsBinaryOpt, IsDateType and
        /// IsDateTypeAndBinaryOpt is true, chosen by _isUnaryOpt and whether critType is
        /// "datetime".
        /// </summary>
        public bool IsUnaryOpt
        {
            get
            {
                if (critId == null) return false;
                return _isUnaryOpt && !critType.Equals("datetime");
            }
            set
            {
                _isUnaryOpt = value;
                OnPropertyChanged(nameof(IsUnaryOpt));
                // The three sibling flags read the same field, so they must be re-raised too.
                OnPropertyChanged(nameof(IsBinaryOpt));
                OnPropertyChanged(nameof(IsDateType));
                OnPropertyChanged(nameof(IsDateTypeAndBinaryOpt));
            }
        }
        /// <summary>
        /// Unlike its siblings it reads critType without a critId guard.
        /// </summary>
        public bool IsBinaryOpt => !_isUnaryOpt && !critType.Equals("datetime");

        public bool MultipleCalenders
        {
            get => _multipleCalenders;
            set
            {
                _multipleCalenders = value;
                OnPropertyChanged(nameof(MultipleCalenders));
            }
        }
        public List<Oplist> oplist { get; set; }
        public string Operator { get; set; }
        public Oplist Operators
        {
            get
            {
                return _operator;
            }
            set
            {
                _operator = value;
                // Logical-operator rows store the operator but skip mode changes and all
                // notifications.
                if (critId == null) return;
                if (_operator != null)
                {
                    // Only the range symbol ">=<=" switches to two-value mode; a null operator
                    // leaves the mode unchanged.
                    _isUnaryOpt = !_operator.OperatorSymbol.Equals(">=<=");
                }
                // Each operator change makes the from input active again.
                _isFromActive = true;
                OnPropertyChanged(nameof(Operators));
                OnPropertyChanged(nameof(OperatorText));
                OnPropertyChanged(nameof(IsUnaryOpt));
                OnPropertyChanged(nameof(IsBinaryOpt));
                OnPropertyChanged(nameof(IsDateType));
                OnPropertyChanged(nameof(IsDateTypeAndBinaryOpt));
                OnPropertyChanged(nameof(IsReadOnly));
                OnPropertyChanged(nameof(IsPicker));
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(FromDate));
                OnPropertyChanged(nameof(datePicker));
            }
        }
        public bool IsDateTypeAndBinaryOpt
        {
            get
            {
                if (critId == null) return false;
                return !_isUnaryOpt && critType.Equals("datetime");
            }
        }

        public bool IsDateType
        {
            get {
                if (critId == null) return false;
                return critType.Equals("datetime") && _isUnaryOpt;
            }
        }
        /// <summary>
        /// Date pickers are disabled for isempty and isfilled; otherwise the stored flag applies.
        /// </summary>
        public bool datePicker
        {
            get
            {
                if (critId == null || _operator == null) return false;
                string oprVal = _operator.OperatorSymbol;
                bool isEmptyOrFilled = oprVal.Equals("isempty") || oprVal.Equals("isfilled");
                if (isEmptyOrFilled)
                {
                    return false;
                }
                return _isDatePickerEnabled;
            }
            set
            {
                _isDatePickerEnabled = value;
                OnPropertyChanged(nameof(datePicker));
                // Also re-raises Operators so bindings on the operator refresh with the picker
                // state.
                OnPropertyChanged(nameof(Operators));
            }
        }
        public bool IsFromActive
        {
            get => _isFromActive;
            set
            {
                _isFromActive = value;
                OnPropertyChanged(nameof(IsFromActive));
            }
        }
        /// <summary>
        /// Reports the current time instead of the stored date when there is no operator or it is
        /// isempty/isfilled; ToDate has no such rule.
        /// </summary>
        public DateTime FromDate
        {
            get
            {
                if (critId == null || _operator == null) return DateTime.Now;
                string oprVal = _operator.OperatorSymbol;
                bool isEmptyOrFilled = oprVal.Equals("isempty") || oprVal.Equals("isfilled");
                if (isEmptyOrFilled)
                {
                    return DateTime.Now;
                }
                return _fromDateValue;
            }
            set
            {
                _fromDateValue = value;
                OnPropertyChanged(nameof(FromDate));
            }
        }
        public DateTime ToDate
        {
            get => _toDateValue;
            set
            {
                _toDateValue = value;
                OnPropertyChanged(nameof(ToDate));
            }
        }
        public string ToCritValue { get; internal set; }
        /// <summary>
        /// Recomputed on each read: "Numeric" for critType "number", "Default" otherwise, empty for
        /// logical-operator rows.
        /// </summary>
        public string KeyBoardType
        {
            get {
                if (critId == null) return string.Empty;
                if (critType == "number")
                {
                    _keyBoardType = "Numeric";
                }
                else
                {
                    _keyBoardType = "Default";
                }
                return _keyBoardType;
            }
        }
        /// <summary>
        /// Raises any given property name; CritName uses it, while the private OnPropertyChanged
        /// below serves the other setters.
        /// </summary>
        public void RaisedOnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string nameOfProperty = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(nameOfProperty));
        }
    }
}
