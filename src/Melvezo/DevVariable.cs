/*
 * Wraps one reflected field of an owner as a named variable with a dotted full path, a
 * VariableReferencer for reading and writing its value, and optional slider ranges taken from
 * DevVariableRangeAttribute. Serialize flattens the path, type, current value and both ranges into
 * one pipe-separated line.
 */
using System;
using System.Xml;
using System.Reflection;

namespace Melvezo
{
    //===== DevVariable ========================================================
    public class DevVariable
    {
        public      string              name;
        public      VariableReferencer  reference;
        public      string              fullPath;
        public      SliderDesc          slider;

        public DevVariable(object owner, FieldInfo field, string classPath, string exportName = null)
        {
            // A non-empty exportName replaces the field name in both name and fullPath.
            name = exportName.IsNullOrEmpty()? field.Name : exportName;
            fullPath = classPath + "." + name;

            DevVariableRangeAttribute attr  = field.GetAttribute<DevVariableRangeAttribute>(false);
            // Without the attribute every range field is zero, so both HasIntRange and
            // HasFloatRange read false.
            slider   = attr == null? new SliderDesc() : attr.slider;

            reference  = new VariableReferencer(owner, field);
        }

        public string Serialize()
        {
            // Nine fields in a fixed order; the type is Type.Name, so a float field shows as
            // "Single". The value comes from StringValue, so it follows that property's
            // conversions.
            return string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}", fullPath, reference.VariableType.Name, reference.StringValue, slider.intMin, slider.intMax, slider.intDefault, slider.floatMin, slider.floatMax, slider.floatDefault);
        }

        //===== SliderDesc =================================================
        public class SliderDesc
        {
            public      int                 intMin;
            public      int                 intMax;
            public      int                 intDefault;
            public      float               floatMin;
            public      float               floatMax;
            public      float               floatDefault;

            //===== Int ========================================================
            public bool HasIntRange
            {
                get
                {
                    // A range counts only when min and max differ; for example 5..5 is treated as
                    // no range.
                    return intMin == intMax? false : true;
                }
            }

            //===== Float ======================================================
            public bool HasFloatRange
            {
                get
                {
                    return floatMin == floatMax? false : true;
                }
            }
        }
    }

    //===== DevVariableRangeAttribute ==========================================
    [AttributeUsage(AttributeTargets.Field)]
    public class DevVariableRangeAttribute : Attribute
    {
        public      DevVariable.SliderDesc      slider;

        //===== Int ========================================================
        public DevVariableRangeAttribute(int min, int max, int def = 0)
        {
            // Only the int fields are set, and the float ones stay zero; a literal like (0, 10)
            // picks this overload, while (0f, 1f) picks the float one.
            slider           = new DevVariable.SliderDesc();
            slider.intMin   = min;
            slider.intMax   = max;
            slider.intDefault     = def;
        }

        //===== Float ======================================================
        public DevVariableRangeAttribute(float min, float max, float def = 0f)
        {
            slider           = new DevVariable.SliderDesc();
            slider.floatMin     = min;
            slider.floatMax     = max;
            slider.floatDefault     = def;
        }
    }
}
