using System;
using System.ComponentModel;

namespace BrilaZo.CustomTypeConverters
{
    /// <summary>
    /// Converts MyClass to and from the form "text,number,date", with the number and the date in
    /// the culture given. Text may contain commas: the number and the date are the last two fields.
    /// </summary>
    public class MyClassConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {   
            if(sourceType == typeof(string))
                return true;
            return base.CanConvertFrom(context, sourceType);
        }
        public override object ConvertFrom( ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if(value is string)
            {
                string[] values = ((string)value).Split(new char[] {','});
                // The number and the date are the last two fields; the text before them keeps its
                // commas. A null culture stands for the current culture.
                int last = values.Length - 1;
                return new MyClass(String.Join(",", values, 0, last - 1),
                    Int32.Parse(values[last - 1], culture), DateTime.Parse(values[last], culture));
            }
            return base.ConvertFrom(context, culture, value);
        }
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                MyClass myClass = value as MyClass;
                // Dates are written with the culture's default format, which keeps the seconds.
                return myClass.Text + "," + myClass.Number.ToString(culture) + "," + myClass.Date.ToString(culture);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    [TypeConverter(typeof(MyClassConverter))]
    public class MyClass
    {
        string m_text;
        int m_number;
        DateTime m_date;
        public MyClass (string text, int number, DateTime date)
        {
            m_text = text;
            m_number = number;
            m_date = date;
        }
        public string Text {get {return m_text;}}
        public int Number {get {return m_number;}}
        public DateTime Date {get {return m_date;}}
    }
}
