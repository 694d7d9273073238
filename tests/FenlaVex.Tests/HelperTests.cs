/*
 * Checks the non-UI helpers: quoting tab-separated cells and splitting rows, reading typed static
 * fields by reflection, named shared memory seen from two instances, the SafetyLocker guard around
 * ISafetyObject, and the TRON trace log. Each fact is independent. The trace fact writes to a temp
 * file and clears the Default listener's log file name when it is done.
 */
#define 起動シーケンス調査
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using FenlaVex;
using Xunit;

namespace FenlaVex.Tests
{
    // タブ区切りセル
    public class TabCellTests
    {
        [Fact]
        public void CellsWithNewlinesAreQuotedAndRestored()
        {
            // A cell that holds a newline is wrapped in quotes, its CRLF is shortened to LF and
            // each quote is doubled. FromTabCell undoes all three steps.
            string cell = Tab区切りHelper.ToTabCell("a\r\nb\"c");
            Assert.Equal("\"a\nb\"\"c\"", cell);
            Assert.Equal("a\r\nb\"c", Tab区切りHelper.FromTabCell(cell));
            // Text without a newline is left as it is, quotes included. FromTabCell likewise
            // leaves a quoted cell without a newline unchanged.
            Assert.Equal("say \"hi\"", Tab区切りHelper.ToTabCell("say \"hi\""));
            Assert.Equal("\"q\"", Tab区切りHelper.FromTabCell("\"q\""));
        }

        [Fact]
        public void RowsEndInCrOrCrLf()
        {
            string[] lines;
            // Rows end at CRLF or at a lone CR, but an LF inside a quoted cell stays in its row,
            // so the second row keeps "x\ny" intact.
            Assert.Equal(2, Tab区切りHelper.FormTabStringTo行分割("a\tb\r\n\"x\ny\"\td\r\n", out lines));
            Assert.Equal("\"x\ny\"\td", lines[1]);
            Assert.Equal(3, Tab区切りHelper.FormTabStringTo行分割("1\r2\r\n3", out lines));
            // Text made only of whitespace counts as zero rows and leaves lines null.
            Assert.Equal(0, Tab区切りHelper.FormTabStringTo行分割(" \r\n", out lines));
            Assert.Null(lines);
        }
    }

    // リフレクション
    public class TypeExTests
    {
        public static string Name = "screen";
        public static uint Code = 5;
        public static int Signed = 5;

        [Fact]
        public void StaticFieldsAreReadOnlyWithTheirExactType()
        {
            // GetFieldValue returns uint fields only. An int field or a missing field gives
            // uint.MaxValue. GetFieldString gives null for a non-string field or a null type.
            Assert.Equal("screen", TypeEx.GetFieldString(typeof(TypeExTests), "Name"));
            Assert.Equal(5u, TypeEx.GetFieldValue(typeof(TypeExTests), "Code"));
            Assert.Equal(uint.MaxValue, TypeEx.GetFieldValue(typeof(TypeExTests), "Signed"));
            Assert.Equal(uint.MaxValue, TypeEx.GetFieldValue(typeof(TypeExTests), "None"));
            Assert.Null(TypeEx.GetFieldString(typeof(TypeExTests), "Code"));
            Assert.Null(TypeEx.GetFieldString(null, "Name"));
        }
    }

    // 共有メモリ
    public class SharedMemoryTests
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct Block
        {
            public int Count;
            public double Value;
        }

        [Fact]
        public void TwoInstancesOnOneNameShareTheData()
        {
            // A fresh name on each run keeps this mapping apart from any other mapping with the
            // same prefix.
            string name = "FenlaVexTest_" + Guid.NewGuid().ToString("N");
            using (var a = new 共有メモリ<Block>())
            using (var b = new 共有メモリ<Block>())
            {
                Assert.True(a.Open(name));
                Assert.True(b.Open(name));
                // Write copies a's Data into the shared block, and Read copies the block into b's
                // own Data.
                a.Data.Count = 7;
                a.Data.Value = 1.5;
                Assert.True(a.Write());
                Assert.True(b.Read());
                Assert.Equal(7, b.Data.Count);
                Assert.Equal(1.5, b.Data.Value);

                // Closing a ends only a's access. b stays open on the same block and can still
                // read.
                a.Close();
                Assert.False(a.CanAccess);
                Assert.False(a.Read());
                Assert.False(a.Write());
                Assert.True(b.Read());
            }
        }
    }

    // 排他ロック
    public class SafetyLockerTests
    {
        private class Guarded : ISafetyObject
        {
            public readonly List<string> Calls = new List<string>();
            public void Lock() { Calls.Add("Lock"); }
            public void Unlock() { Calls.Add("Unlock"); }
            /// <summary>
            /// SafetyLocker calls Lock when it is created and Unlock when it is disposed, so a
            /// using block brackets the guarded code.
            /// </summary>
            public SafetyLocker SafetyLock() { return new SafetyLocker(this); }
        }

        [Fact]
        public void LockIsHeldForTheUsingBlockEvenWhenItThrows()
        {
            var obj = new Guarded();
            using (obj.SafetyLock())
            {
                Assert.Equal(new[] { "Lock" }, obj.Calls);
            }
            Assert.Equal(new[] { "Lock", "Unlock" }, obj.Calls);

            // Unlock still runs when the block throws, as the call list shows afterwards.
            Assert.Throws<InvalidOperationException>(new Action(() =>
            {
                using (obj.SafetyLock())
                {
                    throw new InvalidOperationException();
                }
            }));
            Assert.Equal(new[] { "Lock", "Unlock", "Lock", "Unlock" }, obj.Calls);
        }
    }

    // 起動シーケンス調査
    public class TronTests
    {
        [Fact]
        public void InitAndMemoWriteTheTrace()
        {
            string file = Path.Combine(Temp.NewFolder(), "tron.csv");
            // Clearing the Default listener's LogFileName in finally stops trace output going to a
            // file after this test.
            var listener = (DefaultTraceListener)Trace.Listeners["Default"];
            try
            {
                TRON.Init(file);
                TRON.Memo("開始", this);
                TRON.Memo("次", "画面");
                TRON.Memo("値{1}", "画面");
            }
            finally
            {
                listener.LogFileName = null;
            }
            // Row 0 is a header, and each trace row starts with processId:sequence. Passing this
            // gives the full test class name. Passing a string uses that string in place of the
            // type name.
            string[] lines = File.ReadAllLines(file);
            Assert.Equal("順番, コール深度, メソッド名, \"処理内容\", ソースファイル", lines[0]);
            Assert.StartsWith(Platform.CurrentProcessId + ":1, *", lines[1]);
            Assert.Contains(", FenlaVex.Tests.TronTests.InitAndMemoWriteTheTrace, \"開始\", ", lines[1]);
            Assert.Contains(Platform.CurrentProcessId + ":2, ", lines[2]);
            Assert.Contains(", 画面.InitAndMemoWriteTheTrace, \"次\", ", lines[2]);
            // 中括弧を含む文言もそのまま書く
            Assert.Contains(", 画面.InitAndMemoWriteTheTrace, \"値{1}\", ", lines[3]);
            // Three Memo calls leave the counter at 3. The braces in 値{1} were written literally
            // rather than treated as a format placeholder.
            Assert.Equal(3, TRON.No);
        }
    }
}
