/*
 * Caches display names for concepts, their fields and sections, and looks them up by code. Build
 * must run before any lookup; it replaces both dictionaries, and with duplicate codes the last
 * loaded entry wins. Concept and field lookups turn any failure, such as an unknown code, into an
 * Info-level report and an empty string, while section lookup lets its exception reach the caller.
 */
using Core.Data;
using Sentry;
using System;
using System.Collections.Generic;

namespace Core.Lang
{
	public static class Lexicon
	{
		private static Dictionary<string, LexiconConcept> _Concepts;
		private static Dictionary<string, LexiconSection> _Sections;

		public static void Build()
		{
			_Concepts = new Dictionary<string, LexiconConcept>();
			LexiconDataAccess.GetConcepts().ForEach(AddConcept);

			_Sections = new Dictionary<string, LexiconSection>();
			LexiconDataAccess.GetSections().ForEach(section => { _Sections[section.sectioncode] = section; });
		}

		/// <summary>
		/// Stores the concept first, then gives it a fresh fields map keyed by field code, so any
		/// fields already on the object are dropped.
		/// </summary>
		private static void AddConcept(LexiconConcept concept)
		{
			_Concepts[concept.conceptcode] = concept;
			concept.fields                 = new();
			LexiconDataAccess.GetFields(concept.cfconceptid).ForEach(field => { _Concepts[concept.conceptcode].fields[field.fieldcode] = field; });
		}

		public static string GetConcept(string conceptCode) => GetConcept(conceptCode, true);
		public static string GetConcept(string conceptCode, bool singular) => GetConcept(conceptCode, singular, false);
		/// <summary>
		/// The shorter overloads default to the singular, full name. Before Build, the null
		/// dictionary throws inside the try, so an empty string comes back.
		/// </summary>
		public static string GetConcept(string conceptCode, bool singular, bool abbrev)
		{
			try
			{
				if (abbrev) return singular ? _Concepts[conceptCode].conceptnameabbv : _Concepts[conceptCode].conceptnameabbvplural;
				return singular ? _Concepts[conceptCode].conceptname : _Concepts[conceptCode].conceptnameplural;
			}
			catch (Exception e)
			{
				App.ReportException(e, "Failed to Get Concept: " + conceptCode, 0d, SentryLevel.Info);
				return "";
			}
		}

		public static string GetField(string conceptCode, string fieldCode) => GetField(conceptCode, fieldCode, false);
		public static string GetField(string conceptCode, string fieldCode, bool abbrev)
		{
			try
			{
				return abbrev ? _Concepts[conceptCode].fields[fieldCode].fieldnameabbv : _Concepts[conceptCode].fields[fieldCode].fieldname;
			}
			catch (Exception e)
			{
				App.ReportException(e, "Failed to Get Field: \nConcept:\t" + conceptCode + "\nField:\t" + fieldCode, 0d, SentryLevel.Info);
				return "";
			}
		}

		/// <summary>
		/// An unknown code, or a call before Build, throws to the caller.
		/// </summary>
		public static string GetSection(string sectionCode)
		{
			return _Sections[sectionCode].sectionname;
		}
	}
}
