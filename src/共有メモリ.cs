/*
 * Shares one struct value between processes through a named memory-mapped file sized by
 * Marshal.SizeOf of the struct. Open must run first: inside a MutexLocker on a named mutex, it
 * tries to create the mapping and seed it with the local Data. If that fails, it opens the
 * existing mapping and loads Data from it. Read and Write copy the whole struct at offset 0 under
 * the same mutex, and Dispose closes the mapping before disposing the mutex.
 */
using System;

using System.IO.MemoryMappedFiles;
using System.Threading;

using System.Runtime.InteropServices; // 名前空間「Marshal」で使用

namespace FenlaVex
{
	public class 共有メモリ<共有メモリの構造> : IDisposable where 共有メモリの構造 : struct
	{
		private MemoryMappedFile share_mem = null;
		private MemoryMappedViewAccessor accessor = null;

		public 共有メモリの構造 Data = new 共有メモリの構造();

		public int メモリサイズ { get; private set; } = Marshal.SizeOf(typeof(共有メモリの構造));
		public string 共有メモリ名 { get; private set; }
		public bool CanAccess { get { return accessor != null; } }
		public Mutex 共有メモリの排他制御用Mutex { get; private set; }

		public bool Open(string p共有メモリ名)
		{
			共有メモリ名 = p共有メモリ名;
			// 開き直す場合は前のMutexを解放する
			if (共有メモリの排他制御用Mutex != null)
			{
				共有メモリの排他制御用Mutex.Dispose();
			}
			// The mutex name is the mapping name plus _Mutex, so every process opening the same
			// name shares one lock.
			共有メモリの排他制御用Mutex = new Mutex(false, p共有メモリ名 + "_Mutex");


			using (new MutexLocker(共有メモリの排他制御用Mutex))
			{
				// 共有メモリを作成

				try
				{
					// CreateNew throws when the name already exists, which sends control to the
					// open-existing branch.
					share_mem = MemoryMappedFile.CreateNew(共有メモリ名, メモリサイズ);
					accessor = share_mem.CreateViewAccessor();
					Write();
				}
				catch
				{
					// 既存の共有メモリにアクセス
					try
					{
						share_mem = MemoryMappedFile.OpenExisting(共有メモリ名);
						accessor = share_mem.CreateViewAccessor();

						Read();
					}
					catch { }
				}

				// 生成できなかった場合
				if (accessor == null || share_mem == null)
				{
					Close();
				}
			}


			return CanAccess;
		}

		public void Close()
		{
			using (new MutexLocker(共有メモリの排他制御用Mutex))
			{
				if (accessor != null)
				{
					accessor.Dispose();
					accessor = null;
				}

				if (share_mem != null)
				{
					share_mem.Dispose();
					share_mem = null;
				}
			}
		}

		public bool Read()
		{
			using (new MutexLocker(共有メモリの排他制御用Mutex))
			{
				if (CanAccess == false) return false;

				accessor.Read(0, out Data);
				return true;
			}
		}

		public bool Write()
		{
			using (new MutexLocker(共有メモリの排他制御用Mutex))
			{
				if (CanAccess == false) return false;

				accessor.Write(0, ref Data);
				return true;
			}
		}

		#region IDisposable Support
		private bool disposedValue = false;

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					Close();
					共有メモリの排他制御用Mutex.Dispose();
				}

				disposedValue = true;
			}
		}

		~共有メモリ()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
