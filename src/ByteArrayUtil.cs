/*
 * Reads and writes single bits, big-endian integers of up to four bytes, and hex text within a
 * byte array addressed by index. Every method that takes an index checks its range first and
 * throws OverflowException when an index is negative, past the end or reversed. The bit methods
 * work through an eight-character binary string. The integer methods reverse bytes around
 * BitConverter. GetByteByHexStr is the only method that catches errors, and it returns 0 instead.
 */
using System;
using System.Text;

namespace TcpClientTester
{
	#region ByteArray処理用メソッド集
    /// <summary>
    /// ByteArrayのBit値操作を目的とした静的メソッド集です。
    /// </summary>
    public static class ByteArrayUtil
    {
		/// <summary>
		/// 指定I/F番号のBitを取得します。
		/// </summary>
		/// <param name="tmpByte">取得対象のByte型配列</param>
		/// <param name="iByteNum">取得対象のI/F番号</param>
		/// <param name="iBitNum">取得対象のBit</param>
		/// <returns>取得する0から7のBit値</returns>
		/// <remarks>引数が異常値のときはOverflowExceptionをスローします。</remarks>
		public static Boolean GetBitByByteArray(Byte[] tmpByte, Int32 iByteNum, Int32 iBitNum)
		{
			Boolean bRet = false;

			//エラーチェック処理
			if ((( iByteNum < 0 ) || (iBitNum < 0) || ( 7 < iBitNum ) ||( tmpByte.Length - 1 < iByteNum ) ))
			{
				// A null array never gets here: reading tmpByte.Length throws
				// NullReferenceException first.
				throw new OverflowException();
			}

			//コンバーター処理
			string strByte = "00000000" + Convert.ToString(tmpByte[iByteNum],2);
			// Left-pads to exactly eight binary digits so bit n sits at character 7-n. For
			// example, 5 becomes "00000101", and bit 0 is the last '1'.
			strByte = strByte.Substring(strByte.Length - 8);
			
			//Byte値取得確認
			if (strByte[7-iBitNum] == '1') bRet = true;
			
			return bRet;
		}

		/// <summary>
		/// 指定I/F番号のBitに値を設定します。
		/// </summary>
		/// <param name="tmpByte">設定対象のByte型配列</param>
		/// <param name="iByteNum">設定対象のI/F番号</param>
		/// <param name="iBitNum">設定対象のBit</param>
		/// <param name="bValue">設定対象のBit値</param>
		/// <remarks>引数が異常値のときはOverflowExceptionをスローします。</remarks>
		public static void SetBitToByteArray(Byte[] tmpByte, Int32 iByteNum, Int32 iBitNum, Boolean bValue)
		{
			//エラーチェック処理
			if ((( iByteNum < 0 ) || (iBitNum < 0) || ( 7 < iBitNum ) ||( tmpByte.Length - 1 < iByteNum ) ))
			{
				// Uses the same range rule as GetBitByByteArray, and the array is left unchanged
				// on failure.
				throw new OverflowException();
			}

			//コンバーター処理
			string strByte = "00000000" + Convert.ToString(tmpByte[iByteNum],2);
			strByte = strByte.Substring(strByte.Length - 8);

			string strSetByte = "";

			// Copies all eight characters except position 7-iBitNum, which gets the new value. For
			// example, 5 with bit 1 set gives "00000111", which is 7.
			for(int i = 0 ; 7 >= i ; i++)
			{
				if(( 7 - iBitNum ) == i )
				{
					if(bValue)
					{
						strSetByte = strSetByte + "1";
					}
					else
					{
						strSetByte =strSetByte + "0";
					}
				}
				else
				{
					strSetByte = strSetByte + strByte[i];
				}
			}
			

			// Eight binary digits always fit 0 to 255, so the Int16 to Byte conversion cannot
			// overflow.
			tmpByte[iByteNum] = Convert.ToByte(Convert.ToInt16(strSetByte,2));
			
		}

		/// <summary>
		/// 指定したByte配列AddrからIntegerを取得します。
		/// <para>Byte配列は上位byteから下位Byteの順に格納されていることを想定しています。</para>
		/// </summary>
		/// <param name="tmpByte">取得対象のByte型配列</param>
		/// <param name="iStartNum">取得開始対象のI/F番号</param>
		/// <param name="iCloseNum">取得終了対象のI/F番号</param>
		/// <returns>取得するInt値</returns>
		/// <remarks>引数が異常値のときはOverflowExceptionをスローします。</remarks>
		public static Int32 GetIntByByteArray(Byte[] tmpByte, Int32 iStartNum, Int32 iCloseNum)
		{
			// Starts zeroed, so ranges shorter than four bytes leave the high bytes 0 and give a
			// non-negative result.
			Byte[] rcvByte = new Byte[4];

			//エラーチェック処理
			if ((( iStartNum < 0 ) || (iCloseNum < 0) || (tmpByte.Length - 1 < iStartNum ) || ( tmpByte.Length - 1 < iCloseNum ) || (iStartNum > iCloseNum) || (iCloseNum - iStartNum > 3)))
			{
				// The range is inclusive and limited to four bytes (iCloseNum - iStartNum <= 3).
				throw new OverflowException();
			}

			for(int i = iStartNum ; i <= iCloseNum ; i++)
			{
				// Reverses the big-endian slice so the last byte of the range lands in rcvByte[0].
				// For example, {0x01,0x02} becomes {0x02,0x01,0,0}.
				rcvByte[(iCloseNum - iStartNum) - (i - iStartNum)] = tmpByte[i];
			}
			// BitConverter uses machine byte order, so on little-endian hardware {0x02,0x01,0,0}
			// reads as 0x0102, which is 258.
			return BitConverter.ToInt32(rcvByte,0);
		}

		/// <summary>
		/// 指定したByte配列AddrにIntegerを設定します。
		/// <para>Byte配列は上位byteから下位Byteの順に格納されていることを想定しています。</para>
		/// </summary>
		/// <param name="rcvByte">設定対象のByte型配列</param>
		/// <param name="iStartNum">設定開始対象のI/F番号</param>
		/// <param name="iCloseNum">設定終了対象のI/F番号</param>
		/// <param name="iValue">設定対象のInt値</param>
		/// <remarks>引数が異常値のときはOverflowExceptionをスローします。</remarks>
		public static void SetIntToByteArray(Byte[] rcvByte, Int32 iStartNum, Int32 iCloseNum, Int32 iValue)
		{
			Int32 i = 0;
			//エラーチェック処理
			if ((( iStartNum < 0 ) || (iCloseNum < 0) || (rcvByte.Length - 1 < iStartNum ) || ( rcvByte.Length - 1 < iCloseNum ) || (iStartNum > iCloseNum) || (iCloseNum - iStartNum > 3)))
			{
				throw new OverflowException();
			}

			for(i = iStartNum ; i <= iCloseNum ; i++)
			{
				rcvByte[i] = 0x00;
			}
			// GetBytes returns machine byte order; on little-endian hardware intToByte[0] is the
			// lowest byte.
			Byte[] intToByte = BitConverter.GetBytes(iValue);

			for(i = iStartNum ; i <= iCloseNum ; i++)
			{
				// Writes the low bytes high-first. For range 2..3 and value 258, this gives
				// rcvByte[2]=0x01 and rcvByte[3]=0x02, and bytes beyond the range width are
				// dropped.
				rcvByte[i] = intToByte[ (iCloseNum - iStartNum) - (i - iStartNum)];
			}

		}

		/// <summary>
		/// 指定したByte配列Addr値から16進数表記stringを返します。
		/// </summary>
		/// <param name="rcvByte">取得対象のByte型配列</param>
		/// <param name="iStartNum">取得開始対象のI/F番号</param>
		/// <param name="iCloseNum">取得終了対象のI/F番号</param>
		/// <returns>取得するString値</returns>
		/// <remarks>引数が異常値のときはOverflowExceptionをスローします。</remarks>
		public static string GetHexStrByByteArray(Byte[] rcvByte, Int32 iStartNum, Int32 iCloseNum)
		{
			string strRet = "";

			//エラーチェック処理
			if ((( iStartNum < 0 ) || (iCloseNum < 0) || (rcvByte.Length - 1 < iStartNum ) || ( rcvByte.Length - 1 < iCloseNum ) || (iStartNum > iCloseNum)))
			{
				// Unlike the integer methods, this has no four-byte limit on the range.
				throw new OverflowException();
			}
			
			for(int i = iStartNum ; i <= iCloseNum ; i++)
			{
				// Gives two lowercase hex digits per byte, joined by hyphens, so {0x0A,0xFF}
				// yields "0a-ff".
				strRet += rcvByte[i].ToString("x2");
				if(i != iCloseNum)strRet += "-";

			}
			return strRet;
		}

        /// <summary>
        /// 引数に指定した文字列を16進とみなしてInt型に変換し、Byte型に置き換えます。
        /// </summary>
        /// <param name="hexStr">変換する16進数文字列</param>
        /// <returns>Byte型に置き換えた値を返します。変換できないときは0を返します。</returns>
        public static Byte GetByteByHexStr(string hexStr)
        {
            Int16 rcvInt;

            try
            {
                rcvInt = Convert.ToInt16(hexStr, 16);
            }
            catch
            {
                // Invalid hex characters or overflow give 0, which looks the same as the input
                // "0".
                rcvInt = 0;
            }

            // The cast keeps only the low eight bits in the default unchecked context, so "1A3"
            // gives 0xA3.
            return (Byte)rcvInt;
        }
    }
	#endregion
}
