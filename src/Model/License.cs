/*
 * Holds one license's name, dates, unit and token counts, and its selection and commute state for
 * the commute model; it only stores values.
 */
using System;

namespace BelneLia.SLM.SLMCommute.Model
{
    public class License
    {
        /// <summary>
        /// Only this constructor defaults UnitReqd to "1"; the name constructor leaves it null,
        /// though Commuter.Convert sets it.
        /// </summary>
        public License() { UnitReqd = "1"; }
        public string LicenseName { get; set; }

        public int LicenseNumber { get; set; }

        public int CheckedCount { get; set; }

        /// <summary>
        /// Unit count kept as text, like MaxUnitAllowed, which holds the limit read from the
        /// registry or environment.
        /// </summary>
        public string UnitReqd { get; set; }
        public string MaxUnitAllowed { get; set; }

        public DateTime BirthDate { get; set; }

        public DateTime ExpiryDate { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public DateTime FileBirthDate { get; set; }
        public DateTime FileExpiryDate { get; set; }

        public int CommutedKeys { get; set; }

        public int CommuterDays { get; set; }

        private int commuter_keys_left;
        public int Commuter_keys_left
        {
            get { return commuter_keys_left; }
            set { commuter_keys_left = value; }
        }

        /// <summary>
        /// Starts false; Commuter's list overloads set it after a successful commute or uncommute.
        /// </summary>
        private bool isCommuted = false;
        public bool IsCommuted
        {
            get { return isCommuted; }
            set { isCommuted = value; }
        }

        private bool isAvailable = true;
        public bool IsAvailable
        {
            get { return isAvailable; }
            set { isAvailable = value; }
        }
        /// <summary>
        /// Nullable, so a license can be neither selected nor unselected; Commuter.Convert(Server)
        /// treats null like false and emits only true.
        /// </summary>
        public bool? IsSelected { get; set; }
        public License(string licenseName)
        {
            LicenseName = licenseName;
        }

        public string IssuingServer
        {
            get;
            set;
        }

        public string IssuingBucket
        {
            get;
            set;
        }

        public string IssuingProduct
        {
            get;
            set;
        }

        public int TokenValue
        {
            get;
            set;
        }

        public int LicenseVersion
        {
            get;
            set;
        }
    }

}
