/*
 * Builds, per country code, lists of surnames and of male and female given names from XML
 * resources, then forms random "given surname" names not already in a caller's list. Initialize
 * must run before any name is requested. Lookups index the dictionaries by country code and gender
 * and throw for codes that were not loaded.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using EvteLio.Tx;
using GarroTix.Core;

namespace GarroTix.NetworkedCombatSystem
{
    public class NameGenerator
    {
        /// <summary>
        /// Country code to gender to given names; each loaded country gets exactly a Male and a
        /// Female entry.
        /// </summary>
        private Dictionary<string, Dictionary<Gender, List<string>>> givenNames = new Dictionary<string, Dictionary<Gender, List<string>>>();

        private Dictionary<string, List<string>> surNames = new Dictionary<string, List<string>>();

        /// <summary>
        /// Only the keys of countries are used, each appended to the base path and prefix to name
        /// one resource. A missing resource logs an error and stops the loop, so later countries
        /// stay unloaded. A second call with an already loaded code throws, since Dictionary.Add
        /// rejects duplicate keys.
        /// </summary>
        public void Initialize(string fileprefix, Dictionary<string, string> countries)
        {
            foreach (string countryCode in countries.Keys)
            {    
                XmlDocument namedataDocument = Storage.LoadXmlResource(Configuration.RESOURCE_BASE_PATH + fileprefix + countryCode);

                if (namedataDocument == null)
                {
                    Debug.LogError("NameGenerator: Cannot load name data xml");
                    return;
                }
        
                // The // paths match N elements under SurNames, Male or Female at any depth in the
                // document.
                XmlNodeList surNameNodes = namedataDocument.DocumentElement.SelectNodes("//SurNames/N");
                List<string> surNameList = new List<string>();

                foreach (XmlNode surNameNode in surNameNodes)
                {
                    string name = surNameNode.InnerText;
                    surNameList.Add(name);
                }
                surNames.Add(countryCode, surNameList);


                List<string> maleNameList = new List<string>();
                List<string> femaleNameList = new List<string>();

                Dictionary<Gender, List<string>> firstNames = new Dictionary<Gender, List<string>>();
                firstNames.Add(Gender.Male, maleNameList);
                firstNames.Add(Gender.Female, femaleNameList);

                givenNames.Add(countryCode, firstNames);

                XmlNodeList maleNameNodes = namedataDocument.DocumentElement.SelectNodes("//Male/N");

                foreach (XmlNode nameNode in maleNameNodes)
                {
                    string name = nameNode.InnerText;
                    maleNameList.Add(name);
                }

				XmlNodeList femaleNameNodes = namedataDocument.DocumentElement.SelectNodes("//Female/N");
                
				foreach (XmlNode nameNode in femaleNameNodes)
				{
					string name = nameNode.InnerText;
					femaleNameList.Add(name);
				}
		    }
        }

        /// <summary>
        /// Draws given name and surname independently and repeats until the joined result is absent
        /// from usedNames. usedNames must therefore leave at least one combination free; with 3
        /// given names and 2 surnames there are 6. The list is only read, never added to.
        /// </summary>
        public string GetRandomNameByCountryCodeAndGender(string countryCode, Gender gender, List<string> usedNames)
        {
            string name = "";

            bool isNameFound = false;
            while (isNameFound == false)
            {
                name = GetRandomFirstName(countryCode, gender) + " " + GetRandomSurName(countryCode);
                if (!usedNames.Contains(name))
                {
                    isNameFound = true;
                }
            }
            return name;
        }

        private string GetRandomFirstName(string countryCode, Gender gender)
        {
            // Random.Next(n) returns 0 to n-1. With an empty list it returns 0, and the indexing
            // then throws.
            int number = TXI.Random.Next(givenNames[countryCode][gender].Count);
            return givenNames[countryCode][gender][number];
        }
        
        private string GetRandomSurName(string countryCode)
        {
            int number = TXI.Random.Next(surNames[countryCode].Count);
            return surNames[countryCode][number];
        }
    }

}
