/*
 * Holds details of one display. Each text field reads "Not Available" until set, Primary starts
 * false, and PersianName comes from the Strings resources.
 */
namespace FFME
{
    public class DisplayData
    {
        public bool Primary { get; set; } = false;
        public string InstanceName { get; set; } = "Not Available";
        public string ManufacturerName { get; set; } = "Not Available";
        public string ProductCodeID { get; set; } = "Not Available";
        public string SerialNumberID { get; set; } = "Not Available";
        public string UserFriendlyName { get; set; } = "Not Available";
        public string WeekOfManufacture { get; set; } = "Not Available";
        public string YearOfManufacture { get; set; } = "Not Available";
        /// <summary>
        /// Unlike the other fields, this defaults to a localized resource string.
        /// </summary>
        public string PersianName { get; set; } = Strings.display_persian_name;
    }
}
