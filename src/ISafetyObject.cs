namespace FenlaVex
{
	/// <summary>
	/// 排他処理用インターフェイス
	/// </summary>
	public interface ISafetyObject
	{
		/// <summary>
		/// プロパティのデータをロックします。
		/// </summary>
		void Lock();

		/// <summary>
		///  ロック済みのプロパティをアンロックします。
		/// </summary>
		void Unlock();

		/// <summary>
		///  アンロック時に自動的にロックするロックオブジェクトを返します
		/// </summary>
		/// <returns>ロックオブジェクト</returns>
		SafetyLocker SafetyLock();
	}
}
