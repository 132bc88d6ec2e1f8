/*
 * A titled text input whose Value setter raises ValueChanged on every assignment, even when the
 * new text equals the old one.
 */
using System;

namespace SelmeTia.ViewModels
{
    public class TextField
    {
        public event Action ValueChanged;

        public string Title { get; set; }
        public string Placeholder { get; set; }

        private string _value;
        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                ValueChanged?.Invoke();
            }
        }
    }
}
