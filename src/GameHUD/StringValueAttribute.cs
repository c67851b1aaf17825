using System;

namespace Telnolor.HiddenHeart.GameHUD
{
    /// <summary>
    /// Enum에 연결할 ToNote 값을 정의함.
    /// </summary>
    public class StringValueAttribute : Attribute
    {
        #region Properties
        /// <summary>
        /// Set only through the constructor and has no setter, so the string stays fixed once
        /// applied.
        /// </summary>
        private string _Value;
        public StringValueAttribute(string Value)
        {
            _Value = Value;
        }
        /// <summary>
        /// Holds the stringvalue for a value in an enum.
        /// </summary>
        public string Value
        {
            get { return _Value; }
        }
        #endregion
    }
}
