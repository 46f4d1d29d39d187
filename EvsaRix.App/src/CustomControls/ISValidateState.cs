/*
 * Holds two enums: a bit-flag set of calendar setting changes, where All combines all three, and a
 * three-value date kind.
 */
using System;

namespace EvsaRix.App.CustomControls
{
    [Flags]
    public enum CustomCalandarChanges
    {
        MaxMin = 0b001,
        StartDate = 0b010,
        StartDay = 0b100,
        All = MaxMin | StartDate | StartDay
    }

    public enum DateTypeEnum
    {
        Normal = 0,
        Month = 1,
        Year = 2
    }
}
