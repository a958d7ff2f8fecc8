/*
 * Tests the nitepr converter in two ways: Pspar calls to_pspar directly on lines held in memory,
 * and Run launches the built exe under mono against temporary folders, then reads back the .db it
 * writes beside them. Each fact pins the expected output for game names, comments, cheat header
 * kinds, rewritten code lines and pointer blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace nitepr.Tests
{
	public class NiteprTests
	{
		static string Pspar(params string[] lines)
		{
			// Fixes the game ID and strips the _S line it produces, so expectations start at the
			// _G line.
			return nitepr.to_pspar(lines, "ULUS-10041").Replace("_S ULUS-10041\n", "");
		}

		// Runs the built exe under mono from its own working directory, as a user would.
		static string Run(params string[] args)
		{
			// Each argument is quoted so paths with spaces survive, and the working directory is a
			// new empty folder.
			var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "nitepr.exe") + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\""))) {
				UseShellExecute = false,
				RedirectStandardOutput = true,
				WorkingDirectory = NewDir()
			};
			using (var process = Process.Start(start)) {
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				Assert.Equal(0, process.ExitCode);
				// The working directory must stay empty, so the exe has to write its output next
				// to the input folder.
				Assert.Empty(Directory.GetFiles(start.WorkingDirectory));
				return output;
			}
		}

		static string NewDir()
		{
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		}

		[Fact]
		public void ConvertsDroppedFolderIntoDbBesideIt()
		{
			string folder = Path.Combine(NewDir(), "NitePR");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "ULUS-10041.txt"), ";[Game One]\n#Money\n0x00001000 0x63\n");
			File.WriteAllText(Path.Combine(folder, "ULES-00123.txt"), "#!Health\r\n0x00100000 0x3E7\r\n");
			File.WriteAllText(Path.Combine(folder, "notes.txt"), "#Ignored\n");

			Run(folder);

			// Splitting on _S and sorting makes the check independent of file order; 0x00001000
			// becomes 0x08801000, which is 0x08800000 higher.
			string[] blocks = File.ReadAllText(folder + ".db").Split(new[] { "_S " }, StringSplitOptions.RemoveEmptyEntries);
			Assert.Equal(new[] {
				"ULES-00123\n_G NitePR Converted Game\n_C1 Health\n_M 0x18900000 0x000003E7\n",
				"ULUS-10041\n_G [Game One]\n_C0 Money\n_M 0x08801000 0x00000063\n"
			}, blocks.OrderBy(b => b));

			File.Delete(folder + ".db");
			// A trailing slash must still put the .db beside the folder.
			Run(folder + "/");
			Assert.True(File.Exists(folder + ".db"));
		}

		[Fact]
		public void ReportsBadInputAndSkipsFailingFile()
		{
			Assert.Contains("Please drag and drop your NitePR folder onto the exe...", Run());
			Assert.Contains("Directory not selected...", Run(Path.Combine(NewDir(), "missing")));

			string folder = Path.Combine(NewDir(), "NitePR");
			Directory.CreateDirectory(folder);
			// This file has no value, so the run must report an error and still write the
			// ULUS-10041 block.
			File.WriteAllText(Path.Combine(folder, "ULUS-99999.txt"), "#Broken\n0x00001000\n");
			File.WriteAllText(Path.Combine(folder, "ULUS-10041.txt"), "#Money\n0x00001000 0x63\n");
			Assert.Contains("Error: ", Run(folder));
			Assert.Equal("_S ULUS-10041\n_G NitePR Converted Game\n_C0 Money\n_M 0x08801000 0x00000063\n", File.ReadAllText(folder + ".db"));
		}

		[Fact]
		public void LabelCommentAndTextLines()
		{
			Assert.Equal("_G [Game]\n#note\n#free text\n#[Later]", Pspar(";[Game]", ";note", "", "free text", ";[Later]"));
			// A label becomes the game name only on the very first line; after a blank line it
			// stays a comment and the default name is used.
			Assert.Equal("_G NitePR Converted Game\n#[Late]", Pspar("", ";[Late]"));
		}

		[Fact]
		public void CheatHeaderKinds()
		{
			Assert.Equal("_G NitePR Converted Game\n_C0 Plain\n_C1 One\n_C2 Two", Pspar("#Plain", "#!One", "#!!Two"));
		}

		[Fact]
		public void CodeLinesDropFirstDigitCorrectLowAddressesAndTypeByValueLength()
		{
			// 0x20123456 drops its leading 2, leaving 0x0123456, and adding 0x08800000 gives
			// 0x08923456.
			Assert.Equal("_G NitePR Converted Game\n" +
				"_M 0x08923456 0x00000012\n" +
				"_M 0x1A000000 0x00001234\n" +
				"_M 0x21800001 0x00012345",
				Pspar("0x20123456 0x12", "0x01800000 0x1234", "0x01800001 0x12345"));
		}

		[Fact]
		public void PointerBlocksOpenKeepAndClose()
		{
			// The same pointer again keeps the block open and repeats its two header lines before
			// each code. A different pointer, a new cheat header or the end of input closes the
			// block with 0xD2000000.
			Assert.Equal("_G NitePR Converted Game\n_C2 P\n" +
				"_M 0x68A00000 0x00000000\n_M 0xB8A00000 0x00000000\n_M 0x10000010 0x00001234\n" +
				"_M 0x68A00000 0x00000000\n_M 0xB8A00000 0x00000000\n_M 0x10000020 0x00001234\n" +
				"_M 0xD2000000 0x00000000\n" +
				"_M 0x68B00000 0x00000000\n_M 0xB8B00000 0x00000000\n_M 0x00000030 0x00000012\n" +
				"_M 0xD2000000 0x00000000\n_C0 Next\n" +
				"_M 0x68B00000 0x00000000\n_M 0xB8B00000 0x00000000\n_M 0x00000040 0x00000012\n" +
				"_M 0xD2000000 0x00000000",
				Pspar("#!!P", "0xFFFFFFFF 0x00200000", "0x00000010 0x1234", "0xFFFFFFFF 0x08A00000", "0x00000020 0x1234",
					"0xFFFFFFFF 0x00300000", "0x00000030 0x12", "#Next", "0xFFFFFFFF 0x08B00000", "0x00000040 0x12"));
		}
	}
}
