/*
 * WPF value converters that turn the dance-editing model's values (phase numbers, rhythms, time
 * spans, millisecond and tenth-of-measure counts, playback ratios, licensed features and enum
 * values) into display text or flags, and some of them back again. Each class is stateless;
 * several read the shared App.AppContext for rhythm lists, the empty and all-rhythm placeholders
 * and licence state, and fall back to a fixed result when it is null. Multi-value converters scan
 * their inputs by runtime type rather than position, so binding order matters only for the phase
 * converter, which expects exactly four ints.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Windows.Markup;

namespace DanceWizard
{
    // Converter for a DanceNumber, DanceSubNumber number and flow and blend values to a phase string, and back by parsing the phase string.
    public class PhaseInfoToTextConverter : IMultiValueConverter
    {
        /// <summary>
        /// Builds the phase label from four ints in the order phase number, sub-phase number, flow,
        /// blends; any other count or type yields an empty string.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length == 4 && values[0] is int && values[1] is int && values[2] is int && values[3] is int)
            {
                int phaseNumber = (int)values[0];
                int subPhaseNumber = (int)values[1];
                int flow = (int)values[2];
                int blends = (int)values[3];

                // The phase number is used directly as the key or index into PhaseNumericToName.
                string phaseText = Dance.PhaseNumericToName[phaseNumber];
                // Sub-phase numbers are 1-based, and 0 means none, so sub-phase 2 appends
                // SubPhaseDesignators[1].
                if (subPhaseNumber > 0)
                {
                    phaseText += Dance.SubPhaseDesignators[subPhaseNumber - 1].ToString();
                }

                // A flow of -1 means no flow. When blends are present the flow must still be
                // written so the blend count keeps its position: flow -1 and blends 2 give "+0+2",
                // flow 3 and blends 0 give "+3", flow -1 and blends 0 add nothing.
                if (blends > 0)
                {
                    if (flow == -1)
                    {
                        flow = 0;
                    }
                    phaseText += "+" + flow.ToString() + "+" + blends.ToString();
                }
                else if (flow != -1)
                {
                    phaseText += "+" + flow.ToString();
                }

                return phaseText;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Parses the edited text with Dance.TryParsePhase and returns its four parts in the same
        /// order Convert reads them.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            int danceNumber; int danceSubNumber; int danceFlow; int danceBlends;
            if (!Dance.TryParsePhase(null, (string)value, out danceNumber, out danceSubNumber, out danceFlow, out danceBlends))
            {
                // Binding.DoNothing leaves the bound sources unchanged when the text does not
                // parse.
                return new object[] { Binding.DoNothing, Binding.DoNothing, Binding.DoNothing };
            }
            return new object[] { danceNumber, danceSubNumber, danceFlow, danceBlends };
        }
    }

    /// <summary>
    /// Tells whether the rhythm at a given position of a contra rhythm list is set, with the
    /// position passed as a string ConverterParameter.
    /// </summary>
    public class RhythmIsValidConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Without an application context every rhythm slot is reported as valid.
            if (App.AppContext != null)
            {
                // super special case this logic for the UI to display multiple rhythms in contres names.
                if ((value is List<Rhythm>) && (parameter is string))
                {
                    List<Rhythm> rhythmnList = value as List<Rhythm>;

                    if (Int32.TryParse((string)parameter, out int index))
                    {
                        // An index past the end of the list counts as not valid; for example,
                        // parameter "2" on a two-item list gives false.
                        if (rhythmnList.Count > index)
                        {
                            // A slot is valid when its entry differs from the shared EmptyRhythm
                            // placeholder.
                            return (rhythmnList[index] != App.AppContext.EmptyRhythm);
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                // Reached whenever the value is not a List<Rhythm> or the parameter is not a
                // string that parses as an int.
                throw new NotImplementedException();
            }

            return true;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    // Converter from a list of rhythms used for contra to a string of rhythm abbreviations.
    public class RhythmListToTextConverter : IValueConverter
    {
        /// <summary>
        /// Joins the abbreviations of a rhythm list with slashes, so three rhythms give "A/B/C" for
        /// abbreviations A, B and C; an empty list or a non-list value gives "".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is List<Rhythm>)
            {
                List<Rhythm> rhythmList = value as List<Rhythm>;

                string outputList = "";

                // concatenate it into a string of rhythm abbreviations
                foreach (Rhythm rhythm in rhythmList)
                {
                    // The slash goes before every abbreviation except the one that starts the
                    // string.
                    if (outputList != "")
                    {
                        outputList += "/" + rhythm.Abbreviation;
                    }
                    else
                    {
                        outputList = rhythm.Abbreviation;
                    }
                }


                return outputList;
            }
            else
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns the ConverterParameter only when the incoming value equals true; otherwise
            // Binding.DoNothing leaves the source untouched.
            return ((value != null) && value.Equals(true)) ? parameter : Binding.DoNothing;
        }


    }

    // Converter for a Rhythm to a string
    public class RhythmTextToRhythmConverter : IValueConverter
    {
        /// <summary>
        /// Shows a rhythm by its Name; anything that is not a Rhythm shows as null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Rhythm)
            {
                Rhythm rhythm = value as Rhythm;
                return rhythm.Name;
            }
            return null;
        }

        /// <summary>
        /// Resolves typed text to a rhythm from App.AppContext.RhythmList, so a partly typed name
        /// selects a rhythm.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (App.AppContext != null)
            {
                if (value is string)
                {
                    string name = value as string;
                    // Blank or whitespace-only text clears the selection to the EmptyRhythm
                    // placeholder instead of failing to match.
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        return App.AppContext.EmptyRhythm;
                    }
                    // Matching is a case-insensitive prefix test on the trimmed text, and the
                    // first rhythm in list order wins; for example "wal" matches the first name
                    // starting with "wal". No match returns null.
                    foreach (Rhythm rhythm in App.AppContext.RhythmList)
                    {
                        if (rhythm.Name.ToLower().StartsWith(name.Trim().ToLower()))
                        {
                            return rhythm;
                        }
                    }
                    return null;
                }
                else if (value is Rhythm)
                {
                    // A Rhythm already selected from a list is passed through unchanged.
                    Rhythm rhythm = value as Rhythm;
                    return rhythm;
                }
                else if (value == null)
                {
                    return App.AppContext.EmptyRhythm;
                }
            }

            return null;
        }
    }

    // Converter for a Rhythm to a string
    public class RhythmTextToRhythmFilterConverter : IValueConverter
    {
        /// <summary>
        /// Same display as RhythmTextToRhythmConverter, used where a rhythm acts as a filter.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Rhythm)
            {
                Rhythm rhythm = value as Rhythm;
                return rhythm.Name;
            }
            return null;
        }

        /// <summary>
        /// Mirrors RhythmTextToRhythmConverter.ConvertBack but searches RhythmFilterList, and
        /// returns the AllRhythms entry for blank or null input, so clearing the text removes the
        /// filter.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (App.AppContext != null)
            {
                if (value is string)
                {
                    string name = value as string;
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        return App.AppContext.AllRhythms;
                    }
                    foreach (Rhythm rhythm in App.AppContext.RhythmFilterList)
                    {
                        if (rhythm.Name.ToLower().StartsWith(name.Trim().ToLower()))
                        {
                            return rhythm;
                        }
                    }
                    return null;
                }
                else if (value is Rhythm)
                {
                    Rhythm rhythm = value as Rhythm;
                    return rhythm;
                }
                else if (value == null)
                {
                    return App.AppContext.AllRhythms;
                }
            }
            return null;
        }
    }

    // Converter that converts a TimeSpan to its total number of seconds and back
    public class TimeSpanToSecondsConverter : IValueConverter
    {
        /// <summary>
        /// Exposes a TimeSpan as a double count of seconds, including the fraction; any other value
        /// type gives 0.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value.GetType() == typeof(TimeSpan))
            {
                return ((TimeSpan)value).TotalSeconds;
            }
            return 0;
        }

        /// <summary>
        /// The edited seconds must arrive as a double; they are scaled to milliseconds and
        /// truncated, so 1.2345 becomes 1234 ms.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int totalMilliseconds = (int)((double)value * 1000);
            return new TimeSpan(0, 0, 0, 0, totalMilliseconds);
        }
    }

    // Converter that converts a TimeSpan to a string time formatted as such: 0:00.000
    public class TimeSpanConverter : IValueConverter
    {
        /// <summary>
        /// Formats a TimeSpan as minutes, seconds and milliseconds, such as 2:05.250; non-TimeSpan
        /// values give an empty string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "";
            string format = @"m\:ss\.fff";

            if (value.GetType() == typeof(TimeSpan))
            {
                TimeSpan timeSpan = (TimeSpan)value;
                // The "mm:ss" parameter switches to two-digit minutes and drops the milliseconds;
                // any other parameter keeps the default format.
                if (parameter is string)
                {
                    switch ((string)parameter)
                    {
                        case "mm:ss":
                            format = @"mm\:ss";
                            break;
                    }
                }

                // TimeSpan custom format strings never print a sign, so a negative span gets an
                // explicit "-"; minus 1.5 seconds shows as "-0:01.500".
                if (timeSpan.TotalSeconds < 0.0)
                {
                    result += "-";
                }
                result += timeSpan.ToString(format);
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Same truncating seconds-to-milliseconds conversion as
            // TimeSpanToSecondsConverter.ConvertBack.
            int totalMilliseconds = (int)((double)value * 1000);
            return new TimeSpan(0, 0, 0, 0, totalMilliseconds);
        }
    }

    // Converter for two TimeSpan values to a Text timespan value
    public class EffectiveTimeSpanConverter : IMultiValueConverter
    {
        /// <summary>
        /// Adds every TimeSpan among the bound values, for example 1:30 and 0:15 giving 1:45, then
        /// lets a bound Dance adjust the total before formatting it like TimeSpanConverter.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            TimeSpan sumTimeSpan = TimeSpan.Zero;
            string result = "";
            string format = @"m\:ss\.fff";
            Dance dance = null;
            foreach (object value in values)
            {
                if (value.GetType() == typeof(TimeSpan))
                {
                    sumTimeSpan += (TimeSpan)value;
                }
                else if (value.GetType() == typeof(Dance))
                {
                    // If several Dance values are bound, the last one in the array is used.
                    dance = (Dance)value;
                }
            }
            // Without a Dance the plain sum is shown.
            if (dance != null)
            {
                sumTimeSpan = dance.ComputeEffectiveTime(sumTimeSpan);
            }

            if (parameter is string)
            {
                switch ((string)parameter)
                {
                    case "mm:ss":
                        format = @"mm\:ss";
                        break;
                }
            }
            // The sign is added by hand because the custom format omits it.
            if (sumTimeSpan.TotalSeconds < 0.0)
            {
                result += "-";
            }
            result += sumTimeSpan.ToString(format);
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    // Converter that converts a TimeSpan to a string time formatted suitable for music durations
    public class MusicDurationConverter : IValueConverter
    {
        /// <summary>
        /// Formats a track length with days, hours, minutes and seconds as needed, and no
        /// fractional seconds.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "";

            if (value.GetType() == typeof(TimeSpan))
            {
                TimeSpan timeSpan = (TimeSpan)value;

                // A zero duration shows as an empty string rather than "0:00".
                if (timeSpan != TimeSpan.Zero)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    // Days are prefixed, and hours switch the format to h:mm:ss, so 1 day 2 h 3
                    // min 4 s gives "1d 2:03:04" and 3 min 4 s gives "3:04".
                    if (timeSpan.Days >= 1)
                    {
                        stringBuilder.Append(timeSpan.ToString("%d") + "d ");
                    }
                    if (timeSpan.Hours >= 1)
                    {
                        stringBuilder.Append(timeSpan.ToString(@"h\:mm\:ss"));
                    }
                    else
                    {
                        stringBuilder.Append(timeSpan.ToString(@"m\:ss"));
                    }
                    result = stringBuilder.ToString();
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }


    // Converter for TimeSpan value to a Text timespan value
    public class TimeSpanToTextConverter : IValueConverter
    {
        /// <summary>
        /// Delegates formatting to Utility.TimeSpanAsText, passing the ConverterParameter through
        /// as its format argument; non-TimeSpan values give "".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TimeSpan)
            {
                return Utility.TimeSpanAsText((TimeSpan)value, (string)parameter); 
            }
            else
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((value != null) && value.Equals(true)) ? parameter : Binding.DoNothing;
        }
    }

    // Converter for two TimeSpan values to a Text timespan value
    public class EffectiveTimeSpanToTextConverter : IMultiValueConverter
    {
        /// <summary>
        /// Sums every bound TimeSpan, lets a bound Dance compute the effective time from that sum,
        /// and formats the result with Utility.TimeSpanAsText.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Dance dance = null;
            TimeSpan timeSpan = TimeSpan.Zero;
            // Tracks whether any TimeSpan was bound, so a missing input shows as "" while a
            // genuine zero total is still formatted.
            bool timeSpanFound = false;
            foreach (object value in values)
            {
                if (value.GetType() == typeof(Dance))
                {
                    dance = (Dance)value;
                }
                else if (value.GetType() == typeof(TimeSpan))
                {
                    timeSpan += (TimeSpan)value;
                    timeSpanFound = true;
                }
            }
            if (timeSpanFound)
            {
                if (dance != null)
                {
                    timeSpan = dance.ComputeEffectiveTime(timeSpan);
                }
                // A parameter that is not a string is passed on as a null format.
                if (parameter is string)
                {
                    return Utility.TimeSpanAsText(timeSpan, (string)parameter);
                }
                else
                {
                    return Utility.TimeSpanAsText(timeSpan, null);
                }
            }
            else
            {
                return "";
            }
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class TimeMillisecondsToTextConverter : IValueConverter
    {
        /// <summary>
        /// Treats the int value as milliseconds and formats it; non-int values give "".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int)
            {
                TimeSpan timeSpan = new TimeSpan(0,0,0,0,(int)value);
                if (parameter != null)
                {
                    string key = (string)parameter;
                    // The "s" key shows whole seconds, rounded with Math.Round's default to-even
                    // rule, so 90500 ms gives "90 seconds" and 91500 ms gives "92 seconds".
                    if (key == "s") // just seconds instead of a time format
                    {
                        return ((int)Math.Round(timeSpan.TotalSeconds)).ToString() + " seconds";
                    }
                    else
                    {
                        return Utility.TimeSpanAsText(timeSpan, (string)parameter);
                    }
                }
                else
                {
                    return Utility.TimeSpanAsText(timeSpan, null);
                }
            }
            else
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((value != null) && value.Equals(true)) ? parameter : Binding.DoNothing;
        }
    }


    // Converter for a number in tenths, like measures to a standard format
    public class MeasureTenthsToTextConverter : IValueConverter
    {
        /// <summary>
        /// Treats the int as tenths of a measure, so 125 shows as "12.5 measures". The value is
        /// formatted with one decimal in the current thread culture, not the culture argument.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int)
            {
                return (0.1 * (int)value).ToString("F1") + " measures";
            }
            else
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((value != null) && value.Equals(true)) ? parameter : Binding.DoNothing;
        }
    }

    // Converter that converts a TimeSpan to a string suitable for displaying seconds
    public class TimeSpanToSecondsTextConverter : IValueConverter
    {
        /// <summary>
        /// Shows a TimeSpan as whole seconds, truncating the fraction, so 59.9 seconds shows as "59
        /// seconds".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TimeSpan)
            {
                return ((int)((TimeSpan)value).TotalSeconds).ToString() + " seconds";
            }
            else
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((value != null) && value.Equals(true)) ? parameter : Binding.DoNothing;
        }
    }

    // Converter that converts a Video Playback Ratio to a percentage string
    public class RatioToPercentageConverter : IValueConverter
    {
        /// <summary>
        /// Turns a playback ratio such as 1.25 into "125%", with the fraction truncated after
        /// scaling; other value types give "".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((value is double) || (value is float))
            {
                return ((int)(System.Convert.ToDouble(value) * 100)).ToString() + "%";
            }
            else
            {
                return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((value != null) && value.Equals(true)) ? parameter : Binding.DoNothing;
        }
    }

    #region Converters for Licensing

    public class GetFeatureStateConverter : IValueConverter
    {
        /// <summary>
        /// Casts the bound value to LicensedFeature and returns App.AppContext's state for it, or
        /// null when there is no application context.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // we get a class with all possible features and we return which ones are really enabled
            LicensedFeature feature = (LicensedFeature)value;
            if (App.AppContext != null)
            {
                return App.AppContext.GetFeatureState(feature);
            }
            else
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class IsFeatureEnabledConverter : IValueConverter
    {
        /// <summary>
        /// Returns App.AppContext.IsFeatureEnabled for the bound LicensedFeature, or null when
        /// there is no application context, so a bound flag receives null rather than false before
        /// the context exists.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // we get a class with all possible features and we return which ones are really enabled
            LicensedFeature feature = (LicensedFeature)value;
            if (App.AppContext != null)
            {
                return App.AppContext.IsFeatureEnabled(feature);
            }
            else
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    #endregion

    #region EnumToCollectionConverter

    /// <summary>
    /// Immutable pair handed to enum-bound controls: Value holds the enum member and Description
    /// holds the text to show for it.
    /// </summary>
    public class ValueDescription
    {
        public object Value { get; }
        public object Description { get; }

        public ValueDescription(object value, object description)
        {
            this.Value = value;
            this.Description = description;
        }
    }

    // converter to generate a ValueConverter for enum databinding (e.g. for combo boxes)
    // see https://stackoverflow.com/questions/4977086/wpf-simple-binding-to-enum
    [ValueConversion(typeof(Enum), typeof(IEnumerable<ValueDescription>))]
    public class EnumToCollectionConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Lists every member of the bound value's enum type, in the order Enum.GetValues returns
        /// them, each paired with its Description() result. Only the value's type matters, not
        /// which member it holds.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Enum.GetValues(value.GetType()).Cast<Enum>().Select(e => new ValueDescription(e, e.Description())).ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returning null sends null back to the source, so the converter is only meant for
            // one-way bindings such as an ItemsSource.
            return null;
        }

        /// <summary>
        /// Returning this lets XAML use the converter directly as a markup extension without
        /// declaring it as a resource first.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }

    #endregion
}
