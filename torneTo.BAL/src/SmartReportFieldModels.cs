using System;
using System.Collections.Generic;

namespace torneTo.BAL
{
    /// <summary>
    /// A block of a multi-field smart-report property (test steps, parameters, results): rows of
    /// named fields laid out as a table or as a form. Type holds the FormatTypeEnum name.
    /// </summary>
    public class SmartReportMultipleFieldCollection
    {
        public enum FormatTypeEnum { Table, Form }

        public SmartReportMultipleFieldCollection(FormatTypeEnum type)
        {
            this.Type = type.ToString();
        }

        public string Type { get; set; }

        public List<List<SmartReportMultipleFieldModel>> Fields { get; set; }
    }

    /// <summary>
    /// One named field (a column of a table block) and its values.
    /// </summary>
    public class SmartReportMultipleFieldModel
    {
        public SmartReportMultipleFieldModel(string name)
        {
            this.Name = name;
        }

        public string Name { get; set; }

        public List<SmartReportFieldValueModel> Value { get; set; }
    }

    /// <summary>
    /// One value of a field: plain text, a hyperlink to Uri or an image at Uri; ClassName is added
    /// to the element when AddClassAttribute is set.
    /// </summary>
    public class SmartReportFieldValueModel
    {
        public enum FieldTypeEnum { Text, Hyperlink, Image }

        public SmartReportFieldValueModel(string value, FieldTypeEnum fieldType)
        {
            this.Value = value;
            this.FieldType = fieldType;
        }

        public string Value { get; set; }

        public FieldTypeEnum FieldType { get; set; }

        public Uri Uri { get; set; }

        public bool AddClassAttribute { get; set; }

        public string ClassName { get; set; }
    }
}
