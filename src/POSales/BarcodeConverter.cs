/*
 * Turns a single character into a sequence of bar elements for display. The character is looked up
 * in a table of patterns made of 'n' and 'w', and each position of the pattern becomes an item
 * with a brush and a width. Even positions are drawn black and odd positions transparent, so drawn
 * and empty elements alternate, starting with a drawn one. Conversion is one-way, and converting
 * back throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace EasyInvoice.POSales
{
    public class BarcodeConverter : IValueConverter
    {
        /// <summary>
        /// A shared instance, so bindings can all refer to one converter.
        /// </summary>
        public static readonly BarcodeConverter Instance = new BarcodeConverter();

        /// <summary>
        /// Each pattern has ten characters, and Convert turns 'n' into width 1 and 'w' into width
        /// 2. Lookup is case-sensitive, so lowercase letters have no entry.
        /// </summary>
        private Dictionary<char, string> _codes = new Dictionary<char, string> {
    {'0', "nnnwwnwnnn"},  {'1', "wnnwnnnnwn"},
    {'2', "nnwwnnnnwn"},  {'3', "wnwwnnnnnn"},
    {'4', "nnnwwnnnwn"},  {'5', "wnnwwnnnnn"},
    {'6', "nnwwwnnnnn"},  {'7', "nnnwnnwnwn"},
    {'8', "wnnwnnwnnn"},  {'9', "nnwwnnwnnn"},
    {'A', "wnnnnwnnwn"},  {'B', "nnwnnwnnwn"},
    {'C', "wnwnnwnnnn"},  {'D', "nnnnwwnnwn"},
    {'E', "wnnnwwnnnn"},  {'F', "nnwnwwnnnn"},
    {'G', "nnnnnwwnwn"},  {'H', "wnnnnwwnnn"},
    {'I', "nnwnnwwnnn"},  {'J', "nnnnwwwnnn"},
    {'K', "wnnnnnnwwn"},  {'L', "nnwnnnnwwn"},
    {'M', "wnwnnnnwnn"},  {'N', "nnnnwnnwwn"},
    {'O', "wnnnwnnwnn"},  {'P', "nnwnwnnwnn"},
    {'Q', "nnnnnnwwwn"},  {'R', "wnnnnnwwnn"},
    {'S', "nnwnnnwwnn"},  {'T', "nnnnwnwwnn"},
    {'U', "wwnnnnnnwn"},  {'V', "nwwnnnnnwn"},
    {'W', "wwwnnnnnnn"},  {'X', "nwnnwnnnwn"},
    {'Y', "wwnnwnnnnn"},  {'Z', "nwwnwnnnnn"},
    {'-', "nwnnnnwnwn"},  {'.', "wwnnnnwnnn"},
    {' ', "nwwnnnwnnn"},  {'*', "nwnnwnwnnn"},
    {'$', "nwnwnwnnnn"},  {'/', "nwnwnnnwnn"},
    {'+', "nwnnnwnwnn"},  {'%', "nnnwnwnwnn"},
};

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string code;
            // A non-char value makes this cast throw, and an unknown character returns null, which
            // gives no elements at all.
            if (!_codes.TryGetValue((char)value, out code))
                return null;
            // The result is a lazy query of anonymous items whose Color and Width are read by
            // name. For '0' ("nnnwwnwnnn"), position 3 is transparent with width 2 and position 4
            // is black with width 2.
            return 
                from i in Enumerable.Range(0, code.Length)
                select new { 
                    Color = (i % 2 == 0) ? Brushes.Black : Brushes.Transparent,
                    Width = (code[i] == 'n') ? 1 : 2 
                };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
