/*
 * Edits an in-memory list of lines of the form name = "value" so the snapshot named by
 * snapshot.lastUID can be renamed or removed. Callers fill the list with addLine, call an edit
 * method, then read the list back with getLines. Each edit resolves the last UID, then that
 * snapshot's prefix, and does nothing when either is missing. Every line must contain "=" for name
 * lookups to work.
 */
using System;
using System.Collections.Generic;

namespace Seldara.LVDR
{
	public class VmLastSnapshotHelper
	{
		/// <summary>
		/// getLines returns this same list, so later edits are visible to the caller.
		/// </summary>
		private List<string> lines = new List<string>();

		public void addLine(string line)
		{
			lines.Add(line);
		}

		public List<string> getLines()
		{
			return lines;
		}

		//	snapshot4.uid = "128232962"	
		private string getParameterValue(string line)
		{
			// Takes the text between the first and last double quote, giving 128232962 for the
			// example above.
			int xq1 = line.IndexOf("\"") + 1;
			int xq2 = line.LastIndexOf("\"");
			return line.Substring(xq1, xq2 - xq1);
		}

		private string getParameterName(string line)
		{
			int ei = line.IndexOf("=");
			return line.Substring(0, ei).Trim();
		}

		private string replaceParameterValue(string line, string value)
		{
			int xq1 = line.IndexOf("\"") + 1;
			int xq2 = line.LastIndexOf("\"");
			// Keeps both quotes and everything outside them, so snapshot4.filename = "a" with
			// value b becomes snapshot4.filename = "b".
			line = line.Substring(0, xq1) + value + line.Substring(xq2);
			return line;
		}

		private string findLastUID()
		{
			foreach (string line in lines)
			{
				if (getParameterName(line) == "snapshot.lastUID")
				{
					return getParameterValue(line);
				} //if
			} //foreach
			return null;
		}

		private string findSnapshotPreString(string uid)
		{
			foreach (string line in lines)
			{
				string name = getParameterName(line);
				if (name.StartsWith("snapshot") && name.EndsWith(".uid"))
				{
					if (uid == getParameterValue(line))
					{
						// Returns the name up to and including the first dot, e.g. "snapshot4.",
						// which callers join with suffixes such as "filename".
						return line.Substring(0, line.IndexOf(".") + 1);
					}
				}
			}
			return null;
		}

		
		public void ReplaceLastSnapshotFilename(string newfilename, bool hasMemory = true, bool isVMStateSuspended = false)
		{
			string uid = findLastUID();

			if (string.IsNullOrEmpty(uid))
				return;

			string preString = findSnapshotPreString(uid);

			if (string.IsNullOrEmpty(preString))
				return;

			int cnt = 0;
			foreach (string line in lines)
			{
				string name = getParameterName(line);
				if (name == preString + "filename")
				{
					string newline = replaceParameterValue(line, newfilename);
					// Changing the list inside the foreach works only because the loop breaks at
					// once; enumerating further after the change would throw.
					lines[cnt] = newline;
					break;
				}

				cnt++;
			}

			//find the "description" line
			if (hasMemory)
			{
				cnt = 0;
				foreach (string line in lines)
				{
					string name = getParameterName(line);
					if (name == preString + "description")
					{
						//add snapshot*.type = "1" as the next line
						string typeString = preString + "type = \"1\"";
						// The type line is "2" for a suspended state and "1" otherwise, and goes
						// right after the description line; nothing is added when no description
						// line exists.
						if (isVMStateSuspended)
							typeString = preString + "type = \"2\"";

						if (cnt + 1 < lines.Count)
							lines.Insert(cnt + 1, typeString);
						else
							lines.Add(typeString);

						break;
					}
					cnt++;
				}
			} //if
		} //function

		//******************************************
		// RemoveLastSnapshot
		// Removes the last snapshot from the list of VMs parameters
		//******************************************
		public string RemoveLastSnapshot()
		{
			string filenameValue = null;
			string parentValue = null;

			string uid = findLastUID();
			if (string.IsNullOrEmpty(uid))
				return null;

			string preString = findSnapshotPreString(uid);
			if (string.IsNullOrEmpty(preString))
				return null;

			//find the filename and parent values
			foreach (string line in lines)
			{
				if (getParameterName(line) == preString + "filename")
				{
					filenameValue = getParameterValue(line);
					break;
				}
			}

			foreach (string line in lines)
			{
				if (getParameterName(line) == preString + "parent")
				{
					parentValue = getParameterValue(line);
					break;
				}
			}

			//change the current state to the latest uid
			int cnt = 0;
			foreach (string line in lines)
			{
				if (getParameterName(line) == "snapshot.current")
				{
					// Points the current snapshot at the removed snapshot's parent, or drops the
					// line when there is no parent.
					if (parentValue != null)
						lines[cnt] = "snapshot.current = \"" + parentValue + "\"";
					else
						lines.RemoveAt(cnt);
					break;
				}
				cnt++;
			}

			//remove lines that started with this prestring
			for (int i = 0; i < lines.Count; i++)
			{
				if (lines[i].StartsWith(preString))
				{
					// Decrementing i keeps the line that shifted into slot i from being skipped.
					lines.RemoveAt(i--);
				}
			}

			//find the snapshot.numSnapshots and decrement by 1
			//remove the line if it hits 0
			for (int i = 0; i < lines.Count; i++)
			{
				if (getParameterName(lines[i]) == "snapshot.numSnapshots")
				{
					int value = int.Parse(getParameterValue(lines[i]));
					value--;

					// A count of "3" becomes "2", while "1" drops to 0 and the line is removed.
					if (value < 1) //no more!
					{
						lines.RemoveAt(i);
						break;
					}

					string newline = replaceParameterValue(lines[i], value.ToString());
					lines[i] = newline;

					break;
				}
			}

			return filenameValue;
		}
	}
}
