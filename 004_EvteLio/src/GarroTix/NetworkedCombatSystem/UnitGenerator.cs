/*
 * Provides one lazily created generator that reads a config XML of countries and folder names and
 * hands the countries and a name file prefix to NameGenerator. It then serves random names and
 * character textures by country and gender. All configuration is read in the constructor, so every
 * instance, including ones made through the public constructor, reloads the files. Icons are
 * looked up under the gender's configured folder plus the country code, and each icon call loads
 * that folder's textures again.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using GarroTix.Core;

namespace GarroTix.NetworkedCombatSystem
{
    public class UnitGenerator
    {
        private static UnitGenerator instance;
        public static UnitGenerator Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new UnitGenerator();
                }
                return instance;
            }
        }

        private NameGenerator nameGenerator;
        /// <summary>
        /// Country id attribute mapped to the Country element's text; only the keys reach
        /// NameGenerator.
        /// </summary>
        private Dictionary<string, string> countries;
        private string maleIconFolder;
        private string femaleIconFolder;

        public UnitGenerator()
        {
            nameGenerator = new NameGenerator();
            countries = new Dictionary<string, string>();

            Initialize();
        }

        /// <summary>
        /// If the config is missing, this logs and returns early, leaving NameGenerator without
        /// name data and both icon folders null. A Country without an id attribute throws, and so
        /// does a repeated id on Add.
        /// </summary>
        private void Initialize()
        {
            XmlDocument namedataDocument = Storage.LoadXmlResource(Configuration.RESOURCE_BASE_PATH + Configuration.UNITGENERATOR_CONFIG_FILE);

            if (namedataDocument == null)
            {
                Debug.LogError("Unit Generator: Cannot load config data xml");
                return;
            }

            XmlNodeList countryNodes = namedataDocument.DocumentElement.SelectNodes("//Country");

            foreach (XmlNode node in countryNodes)
            {
                string id = node.Attributes["id"].InnerText;
                string countryName = node.InnerText;
                countries.Add(id, countryName);
            }

            string nameFilenamePrefix = namedataDocument.DocumentElement.SelectSingleNode("//NameFilenamePrefix").InnerText;
            maleIconFolder = namedataDocument.DocumentElement.SelectSingleNode("//MaleCharacterIconFolder").InnerText;
            femaleIconFolder = namedataDocument.DocumentElement.SelectSingleNode("//FemaleCharacterIconFolder").InnerText;

            nameGenerator.Initialize(nameFilenamePrefix, countries);
        }

        public string GenerateUnit(string countryCode, Gender gender, List<string> usedNames)
        {
            return nameGenerator.GetRandomNameByCountryCodeAndGender(countryCode, gender, usedNames);
        }

        public Texture2D GetRandomUnitIcon(string countryCode, Gender gender)
        {
            string iconFolder = "";

            // Female selects the female folder; every other gender value uses the male folder. A
            // null folder concatenates as empty, giving "/" plus the code.
            if (gender == Gender.Female)
            {
                iconFolder = femaleIconFolder + "/" + countryCode;
            }
            else
            {
                iconFolder = maleIconFolder + "/" + countryCode;
            }

			object[] iconList = Resources.LoadAll(iconFolder, typeof(Texture2D));

			if(iconList == null || iconList.Length == 0)
			{
				return null;
			}	
			// Range with int arguments excludes the upper bound, so with 5 textures the index runs
			// from 0 to 4.
			return (Texture2D)iconList[UnityEngine.Random.Range(0, iconList.Length)];		
		}

		public Texture2D GetUnitIcon(string countryCode, Gender gender, string iconName)
		{
			string iconFolder = "";
			
			if (gender == Gender.Female)
			{
				iconFolder = femaleIconFolder + "/" + countryCode;
			}
			else
			{
				iconFolder = maleIconFolder + "/" + countryCode;
			}
			
			object[] iconList = Resources.LoadAll(iconFolder, typeof(Texture2D));
			
			if(iconList == null || iconList.Length == 0)
			{
				return null;
			}	

            // Object here is UnityEngine.Object. Matching uses string.Equals, so the name must
            // match exactly, case included; the first match wins, and no match returns null.
            foreach (Object icon in iconList)
            {
                if (icon.name.Equals(iconName))
                {
                    return icon as Texture2D;
                }
            }
		    return null;
		}
    }
}
