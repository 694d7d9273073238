/*
 * Exercises the model layer through round trips. An IsModel is encoded to a machine code with
 * mcode() and rebuilt from that code, and static helpers derive names from the code. Firmware
 * lists are read from a Models.xml written into a temp folder. Compiled project info is saved,
 * reloaded and checked against its data folder. Temp.NewFolder gives each file-based test a fresh
 * folder to work in.
 */
using System.IO;
using FenlaVex;
using Xunit;
using M = FenlaVex.IsModelBase;

namespace FenlaVex.Tests
{
    // マシンコード
    public class MachineCodeTests
    {
        [Fact]
        public void EveryFieldComesBackFromTheCode()
        {
            // Sets a non-default value in every field, so a field that the encoding drops or
            // shifts shows up as a difference in dump().
            var model = new IsModel
            {
                Mcgen = M.issw_mcgen.MCGEN_2ND, Fwtype = M.issw_fwtype.FWTYPE_ISG, Board = M.ishw_board.BOARD_IS_730_5,
                Romsz = M.issw_romsz.ROMSZ_32MB, Ramsz = M.issw_ramsz.RAMSZ_256MB, Sramsz = M.issw_sramsz.SRAMSZ_128KB,
                Lcd = M.ishw_lcd.LCD_LQ043T1DG38, Pixfmt = M.ishw_pixfmt.PIXFMT_GRAY256, Resol = M.ishw_resol.RESOL_VGA,
                Tp = M.ishw_tp.TP_PCAP_I2C, Sionum = 2, Lan = true, Di = false, Do = true, Bz = true, Snd = false,
                Usbd = true, Usbh = false, Sd = true, Bl = M.ishw_bl.BL_LP8556, Brtbl = 15, Fontnum = 5,
            };
            // Builds a second model from the code string alone; the constructor that takes a code
            // is the parsing side of mcode().
            var parsed = new IsModel(model.mcode());

            // Comparing whole dumps checks all fields at once, so a field missing from the code
            // fails here without needing its own assertion.
            Assert.Equal(model.dump(), parsed.dump());
            Assert.Contains("Mcode: " + model.MachineCode, parsed.dump());
            Assert.Contains("Brtbl: 15", parsed.dump());
            // Pins the model name derived for this combination of fields.
            Assert.Equal("ISG31-4WQ-ML", parsed.ModelName);

            // Changing Brtbl from 15 to 14 must change the code, which shows that Brtbl's value
            // itself is encoded.
            var other = new IsModel(model.mcode()) { Brtbl = 14 };
            Assert.NotEqual(model.mcode(), other.mcode());
        }

        [Fact]
        public void NamesFollowTheModelComments()
        {
            // Only Lcd and Fontnum are set and every other field keeps the IsModel default; each
            // name helper works from the code string alone.
            var m = new IsModel { Lcd = M.ishw_lcd.LCD_TCG043WQLBAANN, Fontnum = 4 };
            Assert.Equal("IS730-4WQ", IsModel.mcode_to_machineType(m.mcode()));
            Assert.Equal("IS730-4WQ-CL", IsModel.mcode_to_modelName(m.mcode()));

            m = new IsModel { Lcd = M.ishw_lcd.LCD_TCG057QVLPEANN, Tp = M.ishw_tp.TP_ANA_REGISTIVE, Fontnum = 5 };
            Assert.Equal("IS731-5Q-D**-ML", IsModel.mcode_to_formalName(m.mcode()));
            Assert.Equal("IS7", IsModel.mcode_to_seriesName(m.mcode()));
        }

        [Fact]
        public void UnknownValuesDoNotSpillIntoTheirNeighbours()
        {
            // LCD, Tp and Bl are set to their unknown values next to known ones. The assertions
            // that follow check that each neighbouring field still decodes to exactly what was
            // set.
            var m = new IsModel
            {
                Lcd = M.ishw_lcd.LCD_UNKNOWN, Pixfmt = M.ishw_pixfmt.PIXFMT_R5G6B5, Resol = M.ishw_resol.RESOL_QVGA,
                Tp = M.ishw_tp.TP_UNKNOWN, Bl = M.ishw_bl.BL_UNKNOWN, Brtbl = 2, Sionum = 1, Fontnum = 1,
                Board = M.ishw_board.BOARD_IS_730_3, Mcgen = M.issw_mcgen.MCGEN_1ST,
            };
            var parsed = new IsModel(m.mcode());
            Assert.Equal(M.ishw_pixfmt.PIXFMT_R5G6B5, parsed.Pixfmt);
            Assert.Equal(M.ishw_resol.RESOL_QVGA, parsed.Resol);
            Assert.Equal(2, parsed.Brtbl);
            Assert.Equal(1, parsed.Sionum);
            Assert.Equal(1, parsed.Fontnum);
            Assert.Equal(M.ishw_board.BOARD_IS_730_3, parsed.Board);
            Assert.Equal(M.issw_mcgen.MCGEN_1ST, parsed.Mcgen);
            // The unknown LCD value survives the round trip and prints as "??".
            Assert.Equal("??", M.lcd_to_string(parsed.Lcd));
        }

        [Fact]
        public void NewVersionStartsAtTwoPointFive()
        {
            Assert.True(IsDef.is_new_version("2.5"));
            Assert.True(IsDef.is_new_version("3.0.0.1"));
            Assert.False(IsDef.is_new_version("2.4.99"));
            Assert.False(IsDef.is_new_version("1.9"));
            int major = 0, forward = 0, backward = 0, build = 0;
            // Splits a dotted version into its four parts through the ref arguments and returns
            // true on success.
            Assert.True(IsDef.version_str_to_int("1.2.3.4", ref major, ref forward, ref backward, ref build));
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { major, forward, backward, build });
        }
    }

    // ファーム一覧とコンパイル済みプロジェクト情報
    public class FirmwareAndCompiledInfoTests
    {
        /// <summary>
        /// xUnit creates a new instance of the test class for each test, so every test gets its own
        /// folder.
        /// </summary>
        private readonly string dir = Temp.NewFolder();

        [Fact]
        public void FirmwareSelectorFindsModelsAndItems()
        {
            // FirmwareSelector は <root>\Models.xml を読む
            File.WriteAllText(Path.Combine(dir, "Models.xml"),
                "<Models><Model name=\"IS730-4WQ\"><Item ID=\"Runtime\" Version=\"1.2\" file=\"rt.bin\"/>" +
                "<Item ID=\"Bootloader\" Version=\"0.9\" file=\"bl.bin\"/></Model><Model name=\"IS731-5Q\"/></Models>");
            var selector = new FirmwareSelector(dir);

            // FindModel matches the name attribute; the lowercase lookup below returns null, so
            // the match is case sensitive.
            isfw_model model = selector.FindModel("IS730-4WQ");
            // FindItem maps ID attribute text such as Runtime to the isfw_item constants, and
            // returns null for an ID the model does not list.
            Assert.Equal("rt.bin", model.FindItem(isfw_item.ID_RUNTIME).file);
            Assert.Equal("0.9", model.FindItem(isfw_item.ID_BOOTLOADER).Version);
            Assert.Null(model.FindItem(isfw_item.ID_SYSTEM_FW));
            // A Model element with no Item children yields an empty Item collection rather than
            // null.
            Assert.Empty(selector.FindModel("IS731-5Q").Item);
            Assert.Null(selector.FindModel("is730-4wq"));
        }

        [Fact]
        public void CompiledProjectInfoRoundTripsAndChecksItsDataFolder()
        {
            string file = Path.Combine(dir, "p" + Platform.DC_COMPILED_PROJ_FILE_EXT);
            var info = new InfoSOSA_CompiledProjectInfo();
            info.cpi.data.folder = "data";
            info.cpi.data.file.Add("a.dat");
            info.cpi.data.file.Add("b.dat");
            info.cpi.runtime.Version = "1.2.3";
            info.cpi.Model.modelcode = "IS730-4WQ";
            // Writes the info as a file with the compiled project extension;
            // LoadCompileDataFromFile reads it back into a new object.
            info.SaveFile(file);

            var loaded = InfoSOSA_CompiledProjectInfo.LoadCompileDataFromFile(file);
            Assert.Equal(new[] { "a.dat", "b.dat" }, loaded.cpi.data.file);
            Assert.Equal("1.2.3", loaded.cpi.runtime.Version);
            Assert.Equal("IS730-4WQ", loaded.cpi.Model.modelcode);

            // データフォルダは <iscpiのフォルダ>\data
            Assert.False(loaded.CheckIScpiFileConsistency(file));
            // The check passes only once every file listed in cpi.data.file exists in this folder.
            // A missing folder, one missing file and a renamed file each give false.
            string data = Path.Combine(Path.GetDirectoryName(file), "data");
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, "a.dat"), "a");
            Assert.False(loaded.CheckIScpiFileConsistency(file));
            File.WriteAllText(Path.Combine(data, "b.dat"), "b");
            Assert.True(loaded.CheckIScpiFileConsistency(file));
            File.Move(Path.Combine(data, "b.dat"), Path.Combine(data, "c.dat"));
            Assert.False(loaded.CheckIScpiFileConsistency(file));

            // Writes truncated XML; loading it returns null instead of throwing, and so does
            // loading a file that does not exist.
            File.WriteAllText(file, "<iscpi><data>");
            Assert.Null(InfoSOSA_CompiledProjectInfo.LoadCompileDataFromFile(file));
            // 読めなかったファイルにはそのまま保存し直せる
            info.SaveFile(file);
            Assert.Null(InfoSOSA_CompiledProjectInfo.LoadCompileDataFromFile(Path.Combine(dir, "none.IScpi")));
        }
    }

    public static class Temp
    {
        public static string NewFolder()
        {
            // A random name under a shared fenlavex-tests folder in the system temp path keeps the
            // folders of separate tests apart.
            string path = Path.Combine(Path.GetTempPath(), "fenlavex-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
