/*
 * Holds the strings for a message: body, subject, two file name/content pairs, four header
 * field/value pairs, sender, original sender and recipients. It has no logic, so every property
 * stays null until it is assigned.
 */
using System;

namespace RentaRex.ViewModel
{
    public class TestData
    {
        public String TestBody { get; set; }
        public String TestSubject { get; set; }
        public String TestFileName1 { get; set; }
        public String TestFileContent1 { get; set; }
        public String TestFileName2 { get; set; }
        public String TestFileContent2 { get; set; }
        /// <summary>
        /// Each numbered field matches the value with the same number only by its name, and nothing
        /// checks that both are set.
        /// </summary>
        public String TestHeaderField1 { get; set; }
        public String TestHeaderValue1 { get; set; }
        public String TestHeaderField2 { get; set; }
        public String TestHeaderValue2 { get; set; }
        public String TestHeaderField3 { get; set; }
        public String TestHeaderValue3 { get; set; }
        public String TestHeaderField4 { get; set; }
        public String TestHeaderValue4 { get; set; }
        public String TestFrom { get; set; }
        public String TestOriginalFrom { get; set; }
        public String TestRecipients { get; set; }
    }
}
