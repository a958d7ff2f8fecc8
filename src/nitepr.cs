/*
 * Converts each matching text file in a folder given on the command line into a block of lines,
 * then writes all the blocks to one ".db" file beside that folder. Main gathers the files and
 * joins what to_pspar returns for each. to_pspar turns comment lines into "_C" or "#" lines and
 * hex "0x" lines into "_M" lines. A pointer line opens a block, which an "_M 0xD2000000" line
 * closes before the next comment line, before a different pointer, or at the end of the file.
 */
using System;
using System.Linq;
using System.IO;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace nitepr
{
	static class nitepr
	{
		[STAThread]
		public static void Main()
		{
			DirectoryInfo dir;
			FileInfo[] csv_files;
			string[] cols;
			string outstr = "";
			if (My.MyProject.Application.CommandLineArgs.Count < 1) {
				Console.WriteLine("Please drag and drop your NitePR folder onto the exe...");
				return;
			}
			if (!(System.IO.Directory.Exists(My.MyProject.Application.CommandLineArgs[0]))) {
				Console.WriteLine("Directory not selected...");
				return;
			}
			dir = new System.IO.DirectoryInfo(My.MyProject.Application.CommandLineArgs[0]);
			// The output path at the end is relative, so setting the current directory to the
			// parent puts the ".db" file beside the dropped folder.
			My.MyProject.Computer.FileSystem.CurrentDirectory = dir.Parent.FullName;
			csv_files = dir.GetFiles("????-?????.txt");
			Console.WriteLine("Lets begin...");
			foreach (FileInfo csv_file in csv_files) {
				// A file that fails to read or convert is reported and skipped, and the remaining
				// files are still processed.
				try {
					Console.WriteLine(csv_file);
					cols = System.IO.File.ReadAllLines(csv_file.FullName);
					outstr = outstr + to_pspar(cols, System.IO.Path.GetFileNameWithoutExtension(csv_file.FullName)) + "\n";
				} catch (Exception ex) {
					Console.WriteLine("Error: " + ex.Message);
				}
			}

			File.WriteAllText(dir.Name + ".db", outstr);

		}

		public static string to_pspar(string[] nitepr, string game_id)
		{
			string tmp;
			string sectlbl;
			string outstr;
			int idx;
			int address;
			int address2;
			int b;

			outstr = "";
			idx = 0;
			sectlbl = "NitePR Converted Game";
			// tmp holds -1 while no pointer block is open; otherwise it holds the pointer's
			// address.
			tmp = Conversions.ToString(-1);
			foreach (string line in nitepr) {
				if (line.Trim().StartsWith("#")) {
					if (Conversions.ToDouble(tmp) > -1) {
						outstr = outstr + "_M 0xD2000000 0x00000000\n";
						tmp = Conversions.ToString(-1);
					}
					// The longer prefix is tested first, since "#!!" also starts with "#!" and
					// "#".
					if (line.Trim().StartsWith("#!!")) {
						outstr = outstr + "_C2 " + line.Trim().Substring(3).Trim() + "\n";
					} else if (line.Trim().StartsWith("#!")) {
						outstr = outstr + "_C1 " + line.Trim().Substring(2).Trim() + "\n";
					} else {
						outstr = outstr + "_C0 " + line.Trim().Substring(1).Trim() + "\n";
					}
				} else if (line.Trim().StartsWith(";")) {
					// Only the very first line can name the section, and only if it ends with "]".
					// The "]" stays in the label.
					if (idx == 0 & line.Trim().EndsWith("]")) {
						sectlbl = line.Trim().Substring(1);
					} else {
						outstr = outstr + "#" + line.Trim().Substring(1) + "\n";
					}
				} else if (line.Trim().StartsWith("0x")) {
					if (line.Trim().StartsWith("0xFFFFFFFF")) {
						address = Convert.ToInt32(Math.Round(Conversion.Val("&H" + line.ToLower().Split(' ').GetValue(1).ToString().Split('x').GetValue(1))));
						// Addresses at or below 0x01800000 are shifted up by 0x08800000.
						if (address <= Conversion.Val("&H01800000")) address = Convert.ToInt32(Math.Round(address + Conversion.Val("&H08800000")));
						if (Conversions.ToDouble(tmp) > -1 & (Conversions.ToDouble(tmp) != address)) {
							outstr = outstr + "_M 0xD2000000 0x00000000\n";
							tmp = Conversions.ToString(-1);
						}
						tmp = Conversions.ToString(address);
						outstr = outstr + string.Format("_M 0x6{0:X07} 0x00000000\n_M 0xB{0:X07} 0x00000000\n", address);
					} else {
						// The first digit after "0x" is dropped and replaced by the size code b.
						// For example, "0x00012345 0x1F" gives address 0x12345 and value 0x1F.
						// With no open block, the address becomes 0x08812345, giving "_M
						// 0x08812345 0x0000001F".
						address = Convert.ToInt32(Math.Round(Conversion.Val("&H" + line.ToLower().Split(' ').GetValue(0).ToString().Split('x').GetValue(1).ToString().Substring(1))));
						address2 = Convert.ToInt32(Math.Round(Conversion.Val("&H" + line.ToLower().Split(' ').GetValue(1).ToString().Split('x').GetValue(1))));
						b = 0;
						// The value's hex digit count sets b: 1–2 digits give 0, 3–4 give 1, and
						// more give 2.
						switch (line.ToLower().Split(' ').GetValue(1).ToString().Split('x').GetValue(1).ToString().Length) {
							case ((1)):
							case ((2)):
								b = 0;
								break;
							case ((3)):
							case ((4)):
								b = 1;
								break;
							default:
								b = 2;
								break;
						}
						//Correct the addresses of the "hi" addresses
						if (address <= Conversion.Val("&H01800000") & Conversions.ToDouble(tmp) < 0) address = Convert.ToInt32(Math.Round(address + Conversion.Val("&H08800000")));
						// Inside a pointer block the address is left unshifted.
						outstr = outstr + string.Format("_M 0x{0:X01}{1:X07} 0x{2:X08}\n", b, address, address2);
					}
				} else if (line.Trim() != "") {
					outstr = outstr + "#" + line + "\n";
				}
				idx += 1;
				// Closes a block that is still open after the last line.
				if (idx == nitepr.Length & Conversions.ToDouble(tmp) > -1) {
					outstr = outstr + "_M 0xD2000000 0x00000000\n";
					tmp = Conversions.ToString(-1);
				}
			}
			// Trimming removes the final newline, and Main adds one back after each file.
			outstr = "_S " + game_id + "\n_G " + sectlbl + "\n" + outstr;
			return outstr.Trim();
		}

	}
}
