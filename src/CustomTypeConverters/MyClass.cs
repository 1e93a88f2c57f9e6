using System;
using System.ComponentModel;

namespace BrilaZo.CustomTypeConverters
{
    /// <summary>
    /// Converts MyClass to and from the form "text,number,date". Text that contains a comma will
    /// break the round trip, because parsing splits on every comma.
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
                // Integer and date parsing here use the current thread culture, not the culture
                // argument that LoadNode passes in.
                return new MyClass(values[0], Int32.Parse(values[1]), DateTime.Parse(values[2]));
            }
            return base.ConvertFrom(context, culture, value);
        }
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                MyClass myClass = value as MyClass;
                // Dates are written with the current culture's default format, so the file reads
                // back correctly only under a compatible culture.
                return myClass.Text + "," + myClass.Number + "," + myClass.Date.ToString();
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
        public MyClass (string s, int i, DateTime dt)
        {
            m_text = s;
            m_number = i;
            m_date = dt;
        }
        public string Text {get {return m_text;}}
        public int Number {get {return m_number;}}
        public DateTime Date {get {return m_date;}}
    }
}
