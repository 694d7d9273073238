/*
 * Computes a 16-bit CRC over a byte array using a 256-entry lookup table, one table step per byte.
 * CalcCRC16 is the only public entry. On its first call it finds the shared static table unfilled
 * and has SetCRC16Table write all 256 constants; every later call reuses them. The running CRC is
 * the only state carried between bytes, so data can be checksummed in pieces by passing each
 * returned value as the initial value of the next call.
 */
using System;

namespace FenlaVex
{
    public static class CRC16
    {
        /// <summary>
        /// Shared by all callers and left all zero by the runtime until SetCRC16Table fills it;
        /// each entry is a ushort because every step XORs a 16-bit value into the CRC.
        /// </summary>
        static ushort[] usCRC16Table = new ushort[256];

        /****************************************
         * 関数名 ： CalcCRC16
         * 機能   ： CRC値を計算する。
         * 引数   ： ・ushort usInitCRC16 : CRC の初期値
         * 　　　　　・byte[] byBuf      : データ配列
         *　　　　　 ・long lLength      : データ配列長さ
         * 戻り値 ： CRC値
         ***************************************/
        public static ushort CalcCRC16(ushort usInitCRC16, byte[] byBuf, long lLength)
        {
            long j = 0;		/* ｶｳﾝﾀ */
            long lIndex = 0;	/* 配列のインデックス */
            // The caller's value starts the register as is. No final inversion or XOR follows the
            // loop, so the value after the last byte is exactly what is returned.
            ushort usCRC = usInitCRC16;		/* CRC データ*/

            // Entry 255 serves as the fill marker: the runtime leaves it 0 and SetCRC16Table
            // writes it last with the nonzero 16448, so the fill runs on the first call and is
            // skipped afterwards.
            if (usCRC16Table[255] == 0){
                // Must run before any byte is processed: with an unfilled table every lookup gives
                // 0 and each step would shrink to a plain right shift by 8 bits.
                SetCRC16Table();
            }
            //ﾊﾞｲﾄ単位でｸﾞﾙｰﾌﾟ化してCRC計算
            for (j = 0; j <= (lLength - 1);j++ )
            {
                //上位byte
                lIndex = (byBuf[j] ^ usCRC) & 0xFF;
                // Only the CRC's low byte meets the data byte to pick the entry, and the CRC moves
                // down 8 bits as the entry is XORed in. Example with initial value 0 and the
                // single byte 0x01: the index is (0x01 ^ 0) & 0xFF = 1, so the CRC becomes (0 >>
                // 8) ^ usCRC16Table[1] = 49345.
                usCRC = (ushort)((usCRC >> 8) ^ usCRC16Table[lIndex]);
            }
            // An lLength of 0 or less skips the loop and returns the initial value without
            // touching byBuf. Otherwise only the first lLength bytes are used, and an lLength past
            // the end of byBuf throws IndexOutOfRangeException inside the loop, as does a null
            // byBuf with a positive length.
            return usCRC;
        }

        /// <summary>
        /// Writes 256 fixed constants one by one into the shared table and computes nothing, so
        /// calling it again just rewrites the same values. Entry i is the value XORed into the
        /// shifted CRC when CalcCRC16 computes index i.
        /// </summary>
        private static void SetCRC16Table()
        {
            // Entry 0 is 0, so an index of 0 only shifts the CRC right by 8 bits; for example a
            // zero data byte against a CRC whose low byte is 0 leaves crc >> 8.
            usCRC16Table[0] = 0;
            // Entries 1 and 2 are reached from a zero CRC by the data bytes 0x01 and 0x02; for
            // 0x02 the index is (0x02 ^ 0) & 0xFF = 2, giving 49537.
            usCRC16Table[1] = 49345;
            usCRC16Table[2] = 49537;
            usCRC16Table[3] = 320;
            usCRC16Table[4] = 49921;
            usCRC16Table[5] = 960;
            usCRC16Table[6] = 640;
            usCRC16Table[7] = 49729;
            usCRC16Table[8] = 50689;
            usCRC16Table[9] = 1728;
            usCRC16Table[10] = 1920;
            usCRC16Table[11] = 51009;
            usCRC16Table[12] = 1280;
            usCRC16Table[13] = 50625;
            usCRC16Table[14] = 50305;
            usCRC16Table[15] = 1088;
            usCRC16Table[16] = 52225;
            usCRC16Table[17] = 3264;
            usCRC16Table[18] = 3456;
            usCRC16Table[19] = 52545;
            usCRC16Table[20] = 3840;
            usCRC16Table[21] = 53185;
            usCRC16Table[22] = 52865;
            usCRC16Table[23] = 3648;
            usCRC16Table[24] = 2560;
            usCRC16Table[25] = 51905;
            usCRC16Table[26] = 52097;
            usCRC16Table[27] = 2880;
            usCRC16Table[28] = 51457;
            usCRC16Table[29] = 2496;
            usCRC16Table[30] = 2176;
            usCRC16Table[31] = 51265;
            usCRC16Table[32] = 55297;
            usCRC16Table[33] = 6336;
            usCRC16Table[34] = 6528;
            usCRC16Table[35] = 55617;
            usCRC16Table[36] = 6912;
            usCRC16Table[37] = 56257;
            usCRC16Table[38] = 55937;
            usCRC16Table[39] = 6720;
            usCRC16Table[40] = 7680;
            usCRC16Table[41] = 57025;
            usCRC16Table[42] = 57217;
            usCRC16Table[43] = 8000;
            usCRC16Table[44] = 56577;
            usCRC16Table[45] = 7616;
            usCRC16Table[46] = 7296;
            usCRC16Table[47] = 56385;
            usCRC16Table[48] = 5120;
            usCRC16Table[49] = 54465;
            usCRC16Table[50] = 54657;
            usCRC16Table[51] = 5440;
            usCRC16Table[52] = 55041;
            usCRC16Table[53] = 6080;
            usCRC16Table[54] = 5760;
            usCRC16Table[55] = 54849;
            usCRC16Table[56] = 53761;
            usCRC16Table[57] = 4800;
            usCRC16Table[58] = 4992;
            usCRC16Table[59] = 54081;
            usCRC16Table[60] = 4352;
            usCRC16Table[61] = 53697;
            usCRC16Table[62] = 53377;
            usCRC16Table[63] = 4160;
            usCRC16Table[64] = 61441;
            usCRC16Table[65] = 12480;
            usCRC16Table[66] = 12672;
            usCRC16Table[67] = 61761;
            usCRC16Table[68] = 13056;
            usCRC16Table[69] = 62401;
            usCRC16Table[70] = 62081;
            usCRC16Table[71] = 12864;
            usCRC16Table[72] = 13824;
            usCRC16Table[73] = 63169;
            usCRC16Table[74] = 63361;
            usCRC16Table[75] = 14144;
            usCRC16Table[76] = 62721;
            usCRC16Table[77] = 13760;
            usCRC16Table[78] = 13440;
            usCRC16Table[79] = 62529;
            usCRC16Table[80] = 15360;
            usCRC16Table[81] = 64705;
            usCRC16Table[82] = 64897;
            usCRC16Table[83] = 15680;
            usCRC16Table[84] = 65281;
            usCRC16Table[85] = 16320;
            usCRC16Table[86] = 16000;
            usCRC16Table[87] = 65089;
            usCRC16Table[88] = 64001;
            usCRC16Table[89] = 15040;
            usCRC16Table[90] = 15232;
            usCRC16Table[91] = 64321;
            usCRC16Table[92] = 14592;
            usCRC16Table[93] = 63937;
            usCRC16Table[94] = 63617;
            usCRC16Table[95] = 14400;
            usCRC16Table[96] = 10240;
            usCRC16Table[97] = 59585;
            usCRC16Table[98] = 59777;
            usCRC16Table[99] = 10560;
            usCRC16Table[100] = 60161;
            usCRC16Table[101] = 11200;
            usCRC16Table[102] = 10880;
            usCRC16Table[103] = 59969;
            usCRC16Table[104] = 60929;
            usCRC16Table[105] = 11968;
            usCRC16Table[106] = 12160;
            usCRC16Table[107] = 61249;
            usCRC16Table[108] = 11520;
            usCRC16Table[109] = 60865;
            usCRC16Table[110] = 60545;
            usCRC16Table[111] = 11328;
            usCRC16Table[112] = 58369;
            usCRC16Table[113] = 9408;
            usCRC16Table[114] = 9600;
            usCRC16Table[115] = 58689;
            usCRC16Table[116] = 9984;
            usCRC16Table[117] = 59329;
            usCRC16Table[118] = 59009;
            usCRC16Table[119] = 9792;
            usCRC16Table[120] = 8704;
            usCRC16Table[121] = 58049;
            usCRC16Table[122] = 58241;
            usCRC16Table[123] = 9024;
            usCRC16Table[124] = 57601;
            usCRC16Table[125] = 8640;
            usCRC16Table[126] = 8320;
            usCRC16Table[127] = 57409;
            // Indexes 128 and up are reached whenever the data byte and the CRC's low byte differ
            // in their top bit, since the index is their XOR masked to 8 bits; 0x80 against a low
            // byte of 0x00 picks this entry, 40961.
            usCRC16Table[128] = 40961;
            usCRC16Table[129] = 24768;
            usCRC16Table[130] = 24960;
            usCRC16Table[131] = 41281;
            usCRC16Table[132] = 25344;
            usCRC16Table[133] = 41921;
            usCRC16Table[134] = 41601;
            usCRC16Table[135] = 25152;
            usCRC16Table[136] = 26112;
            usCRC16Table[137] = 42689;
            usCRC16Table[138] = 42881;
            usCRC16Table[139] = 26432;
            usCRC16Table[140] = 42241;
            usCRC16Table[141] = 26048;
            usCRC16Table[142] = 25728;
            usCRC16Table[143] = 42049;
            usCRC16Table[144] = 27648;
            usCRC16Table[145] = 44225;
            usCRC16Table[146] = 44417;
            usCRC16Table[147] = 27968;
            usCRC16Table[148] = 44801;
            usCRC16Table[149] = 28608;
            usCRC16Table[150] = 28288;
            usCRC16Table[151] = 44609;
            usCRC16Table[152] = 43521;
            usCRC16Table[153] = 27328;
            usCRC16Table[154] = 27520;
            usCRC16Table[155] = 43841;
            usCRC16Table[156] = 26880;
            usCRC16Table[157] = 43457;
            usCRC16Table[158] = 43137;
            usCRC16Table[159] = 26688;
            usCRC16Table[160] = 30720;
            usCRC16Table[161] = 47297;
            usCRC16Table[162] = 47489;
            usCRC16Table[163] = 31040;
            usCRC16Table[164] = 47873;
            usCRC16Table[165] = 31680;
            usCRC16Table[166] = 31360;
            usCRC16Table[167] = 47681;
            usCRC16Table[168] = 48641;
            usCRC16Table[169] = 32448;
            usCRC16Table[170] = 32640;
            usCRC16Table[171] = 48961;
            usCRC16Table[172] = 32000;
            usCRC16Table[173] = 48577;
            usCRC16Table[174] = 48257;
            usCRC16Table[175] = 31808;
            usCRC16Table[176] = 46081;
            usCRC16Table[177] = 29888;
            usCRC16Table[178] = 30080;
            usCRC16Table[179] = 46401;
            usCRC16Table[180] = 30464;
            usCRC16Table[181] = 47041;
            usCRC16Table[182] = 46721;
            usCRC16Table[183] = 30272;
            usCRC16Table[184] = 29184;
            usCRC16Table[185] = 45761;
            usCRC16Table[186] = 45953;
            usCRC16Table[187] = 29504;
            usCRC16Table[188] = 45313;
            usCRC16Table[189] = 29120;
            usCRC16Table[190] = 28800;
            usCRC16Table[191] = 45121;
            usCRC16Table[192] = 20480;
            usCRC16Table[193] = 37057;
            usCRC16Table[194] = 37249;
            usCRC16Table[195] = 20800;
            usCRC16Table[196] = 37633;
            usCRC16Table[197] = 21440;
            usCRC16Table[198] = 21120;
            usCRC16Table[199] = 37441;
            usCRC16Table[200] = 38401;
            usCRC16Table[201] = 22208;
            usCRC16Table[202] = 22400;
            usCRC16Table[203] = 38721;
            usCRC16Table[204] = 21760;
            usCRC16Table[205] = 38337;
            usCRC16Table[206] = 38017;
            usCRC16Table[207] = 21568;
            usCRC16Table[208] = 39937;
            usCRC16Table[209] = 23744;
            usCRC16Table[210] = 23936;
            usCRC16Table[211] = 40257;
            usCRC16Table[212] = 24320;
            usCRC16Table[213] = 40897;
            usCRC16Table[214] = 40577;
            usCRC16Table[215] = 24128;
            usCRC16Table[216] = 23040;
            usCRC16Table[217] = 39617;
            usCRC16Table[218] = 39809;
            usCRC16Table[219] = 23360;
            usCRC16Table[220] = 39169;
            usCRC16Table[221] = 22976;
            usCRC16Table[222] = 22656;
            usCRC16Table[223] = 38977;
            usCRC16Table[224] = 34817;
            usCRC16Table[225] = 18624;
            usCRC16Table[226] = 18816;
            usCRC16Table[227] = 35137;
            usCRC16Table[228] = 19200;
            usCRC16Table[229] = 35777;
            usCRC16Table[230] = 35457;
            usCRC16Table[231] = 19008;
            usCRC16Table[232] = 19968;
            usCRC16Table[233] = 36545;
            usCRC16Table[234] = 36737;
            usCRC16Table[235] = 20288;
            usCRC16Table[236] = 36097;
            usCRC16Table[237] = 19904;
            usCRC16Table[238] = 19584;
            usCRC16Table[239] = 35905;
            usCRC16Table[240] = 17408;
            usCRC16Table[241] = 33985;
            usCRC16Table[242] = 34177;
            usCRC16Table[243] = 17728;
            usCRC16Table[244] = 34561;
            usCRC16Table[245] = 18368;
            usCRC16Table[246] = 18048;
            usCRC16Table[247] = 34369;
            usCRC16Table[248] = 33281;
            usCRC16Table[249] = 17088;
            usCRC16Table[250] = 17280;
            usCRC16Table[251] = 33601;
            usCRC16Table[252] = 16640;
            usCRC16Table[253] = 33217;
            usCRC16Table[254] = 32897;
            // Must stay the last assignment and stay nonzero: CalcCRC16 reads this entry alone to
            // decide whether the table still needs filling, so moving it earlier or making it 0
            // changes when the fill runs.
            usCRC16Table[255] = 16448;
        }
    }
}
