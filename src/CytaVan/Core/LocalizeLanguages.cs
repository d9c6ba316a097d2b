/*
 * Plain data classes holding localization tables: each KeyValueLocalize pairs alignment and font
 * rules with key-value strings, and LocalizeLanguages gathers those under string keys with font,
 * material and locale maps.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace CytaVan.Core
{
    public class LocalizeRules
    {
        public Dictionary<TextAlignment, TextAlignment> alignments = new Dictionary<TextAlignment, TextAlignment>();
        public Dictionary<string, string> fonts = new Dictionary<string, string>();
    }

    public class KeyValueLocalize
    {
        public LocalizeRules rules = new LocalizeRules();
        public Dictionary<string, string> localizeItems = new Dictionary<string, string>();
    }

    public class LocalizeLanguages{

		public Dictionary<string, string> fonts = new Dictionary<string, string>();

		public Dictionary<string, string> fontsCustomMaterials = new Dictionary<string, string>();

		public Dictionary<string, string> locales = new Dictionary<string, string>();

		/// <summary>
		/// Every field starts as an empty dictionary, so a new instance can be read without null
		/// checks.
		/// </summary>
		public Dictionary<string, KeyValueLocalize> localization = new Dictionary<string, KeyValueLocalize>();
	}
}
