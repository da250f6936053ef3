/*
 * A WPF binding converter that turns an integer step code and an "IN" or "OUT" converter parameter
 * into a fade image file name, prefixed with a shared path. Convert first parses the parameter
 * into Direction and then picks the name from that direction's switch table. Codes not in the
 * table, and values that are not boxed ints, yield null. ConvertBack always throws, so bindings
 * using this converter can only flow from source to target.
 */
namespace BraviBexControl {
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Runtime.CompilerServices;

    public class FadeTypeConverter : IValueConverter {
        /// <summary>
        /// Static, so every converter instance uses the same prefix; changing it changes the names
        /// all bindings get.
        /// </summary>
        private static string imagePath = "";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // The cast and Enum.Parse throw when the parameter is null, not a string, or not a
            // Direction member name. Member names match case-sensitively, so "in" fails while "IN"
            // works.
            Direction direction = (Direction)Enum.Parse(typeof(Direction), (string)parameter);

            // Stays null for any code that no case matches, such as 1, 18 or 48.
            string result = null;

            // Only a boxed int matches, so long, double or string sources also return null.
            if (value is int) {
                int val = (int)value;
                if (direction == Direction.IN) {
                    // The tens digit selects image 1 to 4 and the units digit selects the variant:
                    // 1 gives "one", 2 gives "two", and 3 to 7 share "three". For example, 25
                    // gives tens 2 and units 5, so the result is "Fade_In2three.png".
                    switch (val) {
                        case 0:  result = imagePath + "Fade_In0.png"; break;
                        case 11: result = imagePath + "Fade_In1one.png"; break;
                        case 12: result = imagePath + "Fade_In1two.png"; break;
                        case 13:
                        case 14:
                        case 15:
                        case 16:
                        case 17: result = imagePath + "Fade_In1three.png"; break;
                        case 21: result = imagePath + "Fade_In2one.png"; break;
                        case 22: result = imagePath + "Fade_In2two.png"; break;
                        case 23:
                        case 24:
                        case 25:
                        case 26:
                        case 27: result = imagePath + "Fade_In2three.png"; break;
                        case 31: result = imagePath + "Fade_In3one.png"; break;
                        case 32: result = imagePath + "Fade_In3two.png"; break;
                        case 33:
                        case 34:
                        case 35:
                        case 36:
                        case 37: result = imagePath + "Fade_In3three.png"; break;
                        case 41: result = imagePath + "Fade_In4one.png"; break;
                        case 42: result = imagePath + "Fade_In4two.png"; break;
                        case 43:
                        case 44:
                        case 45:
                        case 46:
                        case 47: result = imagePath + "Fade_In4three.png"; break;
                    }
                }
                else if (direction == Direction.OUT) {
                    // Uses the same code table as the IN branch, with Fade_Out names in place of
                    // Fade_In.
                    switch (val) {
                        case 0:  result = imagePath + "Fade_Out0.png"; break;
                        case 11: result = imagePath + "Fade_Out1one.png"; break;
                        case 12: result = imagePath + "Fade_Out1two.png"; break;
                        case 13:
                        case 14:
                        case 15:
                        case 16:
                        case 17: result = imagePath + "Fade_Out1three.png"; break;
                        case 21: result = imagePath + "Fade_Out2one.png"; break;
                        case 22: result = imagePath + "Fade_Out2two.png"; break;
                        case 23:
                        case 24:
                        case 25:
                        case 26:
                        case 27: result = imagePath + "Fade_Out2three.png"; break;
                        case 31: result = imagePath + "Fade_Out3one.png"; break;
                        case 32: result = imagePath + "Fade_Out3two.png"; break;
                        case 33:
                        case 34:
                        case 35:
                        case 36:
                        case 37: result = imagePath + "Fade_Out3three.png"; break;
                        case 41: result = imagePath + "Fade_Out4one.png"; break;
                        case 42: result = imagePath + "Fade_Out4two.png"; break;
                        case 43:
                        case 44:
                        case 45:
                        case 46:
                        case 47: result = imagePath + "Fade_Out4three.png"; break;
                    }
                }
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // Throws for any input, so a TwoWay or OneWayToSource binding fails when it pushes a
            // value back.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Convert matches ConverterParameter strings against these member names, so renaming a
        /// member breaks bindings that pass the old name.
        /// </summary>
        public enum Direction {
            IN, 
            OUT
        }
    }
}
