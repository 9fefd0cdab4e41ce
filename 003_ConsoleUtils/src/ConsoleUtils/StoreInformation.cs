/*
 * Managed views over native store objects that hold only the native pointer and call the plug-in
 * on every property get, so nothing is cached. Strings are copied through Utils.MarshalString,
 * which gives null for a zero pointer. ProductIds walks a native map of listings with an iterator,
 * copying each key. It disposes each pair, then the iterator, then the map.
 */
namespace ConsoleUtils
{
    using System;
    using System.Collections.Generic;
    using global::UnityPlugin;

    // The app's licence, as the store holds it now (the native object is the console's).
    public class LicenseInformation
    {
        /// <summary>
        /// Nothing here releases m_self.
        /// </summary>
        private IntPtr m_self;

        public LicenseInformation(IntPtr self)
        {
            m_self = self;
        }

        /// <summary>
        /// The native call returns an integer; any nonzero value is true.
        /// </summary>
        public bool IsActive { get { return LicenseInformationPlugin.LicenseInformation_IsActive(m_self) != 0; } }

        public bool IsTrial { get { return LicenseInformationPlugin.LicenseInformation_IsTrial(m_self) != 0; } }

        // a FILETIME in UTC
        public DateTime ExpirationDate { get { return DateTime.FromFileTimeUtc((long)LicenseInformationPlugin.LicenseInformation_ExpirationDate(m_self)); } }

        public string CurrentLicenseUserXuid
        {
            // The native side keeps the string; only a copy is returned.
            get { return Utils.MarshalString(delegate() { return LicenseInformationPlugin.LicenseInformation_CurrentLicenseUserXuid(m_self); }); }
        }
    }

    // The title's listing in the store (the native object is the console's).
    public class ListingInformation
    {
        private IntPtr m_self;

        public ListingInformation(IntPtr self)
        {
            m_self = self;
        }

        public string Name { get { return Utils.MarshalString(delegate() { return ListingInformationPlugin.ListingInformation_Name(m_self); }); } }

        public string Description { get { return Utils.MarshalString(delegate() { return ListingInformationPlugin.ListingInformation_Description(m_self); }); } }

        public string FormattedPrice { get { return Utils.MarshalString(delegate() { return ListingInformationPlugin.ListingInformation_FormattedPrice(m_self); }); } }

        public string CurrentMarket { get { return Utils.MarshalString(delegate() { return ListingInformationPlugin.ListingInformation_CurrentMarket(m_self); }); } }

        /// <summary>
        /// The rating number is returned as native code gives it.
        /// </summary>
        public uint AgeRating { get { return ListingInformationPlugin.ListingInformation_AgeRating(m_self); } }

        // the ids of the products (add-ons) listed with the title
        public string[] ProductIds
        {
            get
            {
                List<string> ids = new List<string>();
                IntPtr listings = ListingInformationPlugin.ListingInformation_ProductListings(m_self);
                IntPtr it = ListingInformationPlugin.ListingInformation_ProductListings_First(listings);
                // HasCurrent is checked before the first read, so an empty map yields an empty
                // array. MoveNext both advances and reports whether an element is there. With two
                // listings it goes true, key1, true, key2, false, giving [key1, key2].
                for (bool more = ListingInformationPlugin.ListingInformation_ProductListings_Iterator_HasCurrent(it); more;
                     more = ListingInformationPlugin.ListingInformation_ProductListings_Iterator_MoveNext(it))
                {
                    IntPtr pair = ListingInformationPlugin.ListingInformation_ProductListings_Iterator_Current(it);
                    // The key is copied before the pair is disposed on the next line.
                    ids.Add(Utils.MarshalString(delegate() { return ListingInformationPlugin.ListingInformation_ProductListings_KeyValuePair_Key(pair); }));
                    ListingInformationPlugin.ListingInformation_ProductListings_KeyValuePair_Dispose(pair);
                }
                // The iterator is disposed before the map it walks.
                ListingInformationPlugin.ListingInformation_ProductListings_Iterator_Dispose(it);
                ListingInformationPlugin.ListingInformation_ProductListings_Dispose(listings);
                // Each get builds a new array.
                return ids.ToArray();
            }
        }
    }
}
