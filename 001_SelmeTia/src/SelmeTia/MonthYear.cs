namespace SelmeTia
{
    // The month of a group of pharmacy orders; Invalid stands for no month.
    public readonly record struct MonthYear(int Year, int Month)
    {
        public static readonly MonthYear Invalid = new MonthYear(0, 0);
    }
}
