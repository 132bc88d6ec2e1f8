/*
 * Derives list sections from the first character of each string, for a section indexer. Empty
 * strings fall into section "0". All three methods walk the list in the same way, so their results
 * agree only when they get the same list. Sections are numbered in order of first appearance, and
 * the SortedSet is used only to test membership. For example, ["Apple","Avocado","Banana",""]
 * gives headers [A,B,0], section-for-position {0:0,1:0,2:1,3:2} and position-for-section
 * {0:0,1:2,2:3}.
 */
using Java.Lang;
using System;
using System.Collections.Generic;

namespace SelmeTia.Droid.Helpers
{
	public class SectionIndexerBuilder
	{
		public static Java.Lang.Object[] BuildSectionHeaders(List<string> data)
		{
			List<string> sections = new List<string>();
			SortedSet<string> allSections = new SortedSet<string>();

			foreach (string item in data)
			{
				// The match is case-sensitive, so "apple" and "Apple" start different sections.
				string firstLetter = "0";
				if (item.Length > 0)
				{
					firstLetter = item[0].ToString();
				}

				if (!allSections.Contains(firstLetter))
				{
					// Adds a letter only the first time it is seen, so headers keep their list
					// order rather than sorted order.
					sections.Add(firstLetter);
				}
				allSections.Add(firstLetter);
			}

			Java.Lang.Object[] sectionHeaders = new Java.Lang.Object[sections.Count];
			for (int i = 0; i < sections.Count; i++)
			{
				sectionHeaders[i] = sections[i];
			}

			return sectionHeaders;
		}

		public static Dictionary<int, int> BuildSectionForPositionMap(List<string> data)
		{
			Dictionary<int, int> sectionForPositionDictionary = new Dictionary<int, int>();
			SortedSet<string> allSections = new SortedSet<string>();

			// Starts at -1 so that the first new letter becomes section 0.
			int index = -1;
			int dataIndex = 0;
			foreach (string item in data)
			{
				string firstLetter = "0";
				if (item.Length > 0)
				{
					firstLetter = item[0].ToString();
				}

				if (!allSections.Contains(firstLetter))
				{
					index++;
					allSections.Add(firstLetter);
				}

				sectionForPositionDictionary.Add(dataIndex, index);
				dataIndex++;
			}

			return sectionForPositionDictionary;
		}

		public static Dictionary<int, int> BuildPositionForSectionMap(List<string> data)
		{
			Dictionary<int, int> positionForSectionDictionary = new Dictionary<int, int>();
			SortedSet<string> allSections = new SortedSet<string>();

			int index = -1;
			int dataIndex = 0;
			foreach (string item in data)
			{
				string firstLetter = "0";
				if (item.Length > 0)
				{
					firstLetter = item[0].ToString();
				}

				if (!allSections.Contains(firstLetter))
				{
					index++;
					allSections.Add(firstLetter);
					// Records the index of the first item that opened each section.
					positionForSectionDictionary.Add(index, dataIndex);
				}
				dataIndex++;
			}

			return positionForSectionDictionary;
		}
	}
}
