/*
 * A moment row, always active and with large times, that carries an editable amount with a unit
 * and a digit limit, and reports amount changes.
 */
using Intakes = SelmeTia.Models.Intakes;
using System;

namespace SelmeTia.ViewModels.ViewModelItems
{
    public class MomentViewModelSetAmounts : MomentViewModel
    {
        private float _amount;
        public readonly string Unit;
        private readonly Action<float> _amountChanged;
        public readonly int? MaxDigits;

        public float Amount
        {
            get
            {
                return _amount;
            }

            // The setter has no equality check, so each assignment fires the callback, even with
            // the same value.
            set
            {
                _amount = value;
                _amountChanged?.Invoke(value);
            }
        }

        public MomentViewModelSetAmounts(Intakes.IconType icon, string name, string time, float amount, string unit, Action itemTapAction = null, Action<float> amountChanged = null, int? maxDigits = null) : base(icon, name, time, active: true, itemTapAction, largeTimes: true)
        {
            // Assigned before _amountChanged is set, so construction fires no callback.
            Amount = amount;
            Unit = unit;
            _amountChanged = amountChanged;
            MaxDigits = maxDigits;
        }
    }
}
