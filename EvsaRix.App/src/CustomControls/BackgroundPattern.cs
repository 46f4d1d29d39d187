/*
 * Finds a cell's offset in a row-major grid of Pattern entries: the height percents of the cells
 * above it and the width percents of the cells to its left.
 */
using System.Collections.Generic;

namespace EvsaRix.App.CustomControls
{
    public class BackgroundPattern
    {
        public BackgroundPattern(int columns)
        {
            this.columns = columns;
        }
        public List<Pattern> Pattern;
        protected int columns;

        public float GetTop(int t)
        {
            float top = 0;

            int i = t - columns;
            while (i > -1)
            {
                top += Pattern[i].HightPercent;
                i -= columns;
            }

            return top;
        }

        public float GetLeft(int l)
        {
            float left = 0;

            // Stops at the start of the row: with columns 3 and l 5, it adds Pattern[4] and
            // Pattern[3], then (2+1)%3 is 0.
            for (int i = l - 1; i > -1 && (i + 1) % columns != 0; i--)
            {
                left += Pattern[i].WidthPercent;
            }

            return left;
        }
    }
}
