/*
 * Names a product and keeps its licenses in a list that starts empty instead of null, so callers
 * can add to it directly.
 */
using System.Collections.Generic;

namespace BelneLia.SLM.SLMCommute.Model
{
    public class Product
    {
        public string ProductName { get; set; }

        private List<License> _licenses = new List<License>();
        public List<License> Licenses
        {
            get { return _licenses; }
            set { _licenses = value; }
        }


        public Product(string productName)
        {
            ProductName = productName;
        }
    }
}
