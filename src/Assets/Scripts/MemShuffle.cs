/*
 * Keeps numbers and strings in wrapper objects that hold a transformed copy of the bits rather
 * than the plain value. Each 32-bit or 64-bit holder draws a per-instance key from one shared
 * Random when it is constructed. Every setter writes the value into an explicit-layout union, runs
 * the raw bits through _en_value_uint with the key, and keeps only the result. Every getter runs
 * _de_value_uint and reads the bits back as the requested type. The typed ParamS_ classes forward
 * to those base views, and the array classes hold one separately keyed holder per element.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;


/**
 * メモリ値を難読化するクラス
 * 
 * -- _en_value_uint / _de_value_uint -> uint用の変換/逆変換処理
 * 
 * -- Param32S_value / Param64S_value -> 
 *    32bit/64bit値を格納するクラス
 * 
 * -- ParamS_～ -> 具体的な型を定義したクラス
 **/
public class MemShuffle
{
    /// <summary>
    /// Every holder constructor draws from this one generator, so the keys of all instances come
    /// from one sequence seeded by the millisecond tick count when the class is first used. Two
    /// runs that start on the same tick get the same keys.
    /// </summary>
    private static System.Random random_obj = new System.Random(System.Environment.TickCount);

    /// <summary>
    /// 格納用に変換する処理</summary>
    /// <param name="a">元の値</param>
    /// <param name="b">ランダム値</param>
    /// <returns>変換された値</returns>
    private static uint _en_value_uint(uint a, uint b)
    {
        // Setters store only what this returns, and getters recover values only through
        // _de_value_uint with the same b. The two must therefore stay exact inverses for every a
        // and b. As written it returns a unchanged, so the stored bits equal the plain bits.
        return a;
    }

    /// <summary>
    /// 格納された値を元に戻す処理</summary>
    /// <param name="a">変換された値</param>
    /// <param name="b">ランダム値</param>
    /// <returns>元の値</returns>
    private static uint _de_value_uint(uint a, uint b)
    {
        // For any a and b, _de_value_uint(_en_value_uint(a, b), b) must give back a. If it does
        // not, every ValueX getter and every byte, uint and int array accessor returns altered
        // data.
        return a;
    }

    /// <summary>
    /// 一時的に バイト配列で値にアクセスするためのユニオン型</summary>
    [StructLayout(LayoutKind.Explicit)]
    private struct UnionValueByte32
    {
        /// <summary>
        /// All five fields overlay the same four bytes, so writing uint_val and then reading
        /// byteN_val reinterprets the same memory. Which byte holds the least significant bits
        /// follows the machine's byte order. On a little-endian machine, storing 0x11223344 gives
        /// byte0_val 0x44 and byte3_val 0x11.
        /// </summary>
        [FieldOffset(0)]
        public uint uint_val;

        [FieldOffset(0)]
        public byte byte0_val;

        [FieldOffset(1)]
        public byte byte1_val;

        [FieldOffset(2)]
        public byte byte2_val;

        [FieldOffset(3)]
        public byte byte3_val;

        /// <summary>
        /// Indices 0 to 3 select the byte at that offset. Any other index reads as 0, and a write
        /// to it is dropped without an exception.
        /// </summary>
        public byte this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return byte0_val;
                    case 1: return byte1_val;
                    case 2: return byte2_val;
                    case 3: return byte3_val;
                    default: return 0;
                }
            }
            set
            {
                switch (index)
                {
                    case 0: byte0_val = value; break;
                    case 1: byte1_val = value; break;
                    case 2: byte2_val = value; break;
                    case 3: byte3_val = value; break;
                }
            }
        }
    }

    /// <summary>
    /// 一時的に バイト配列で値にアクセスするためのユニオン型</summary>
    [StructLayout(LayoutKind.Explicit)]
    private struct UnionValueByte64
    {
        /// <summary>
        /// ulong_val and the eight byte fields share the same eight bytes, so byteN_val is the byte
        /// at offset N of the 64-bit value, again in machine byte order.
        /// </summary>
        [FieldOffset(0)]
        public ulong ulong_val;

        [FieldOffset(0)]
        public byte byte0_val;

        [FieldOffset(1)]
        public byte byte1_val;

        [FieldOffset(2)]
        public byte byte2_val;

        [FieldOffset(3)]
        public byte byte3_val;

        [FieldOffset(4)]
        public byte byte4_val;

        [FieldOffset(5)]
        public byte byte5_val;

        [FieldOffset(6)]
        public byte byte6_val;

        [FieldOffset(7)]
        public byte byte7_val;

        /// <summary>
        /// Indices 0 to 7 select a byte. Out-of-range reads return 0 and out-of-range writes change
        /// nothing.
        /// </summary>
        public byte this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return byte0_val;
                    case 1: return byte1_val;
                    case 2: return byte2_val;
                    case 3: return byte3_val;
                    case 4: return byte4_val;
                    case 5: return byte5_val;
                    case 6: return byte6_val;
                    case 7: return byte7_val;
                    default: return 0;
                }
            }
            set
            {
                switch (index)
                {
                    case 0: byte0_val = value; break;
                    case 1: byte1_val = value; break;
                    case 2: byte2_val = value; break;
                    case 3: byte3_val = value; break;
                    case 4: byte4_val = value; break;
                    case 5: byte5_val = value; break;
                    case 6: byte6_val = value; break;
                    case 7: byte7_val = value; break;
                }
            }
        }
    }

    /// <summary>
    /// uint型配列で値にアクセスするための共用体</summary>
    [StructLayout(LayoutKind.Explicit)]
    private struct UnionValueUint64
    {
        /// <summary>
        /// uint0_val covers offsets 0 to 3 and uint1_val covers offsets 4 to 7 of ulong_val. On a
        /// little-endian machine 0x1122334455667788 splits into uint0_val 0x55667788 and uint1_val
        /// 0x11223344.
        /// </summary>
        [FieldOffset(0)]
        public ulong ulong_val;

        [FieldOffset(0)]
        public uint uint0_val;

        [FieldOffset(4)]
        public uint uint1_val;

        /// <summary>
        /// Only 0 and 1 are valid; any other index reads 0 and ignores writes. Param64S_value uses
        /// this indexer to split a 64-bit value into the two halves it transforms one at a time.
        /// </summary>
        public uint this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return uint0_val;
                    case 1: return uint1_val;
                    default: return 0;
                }
            }
            set
            {
                switch (index)
                {
                    case 0: uint0_val = value; break;
                    case 1: uint1_val = value; break;
                }
            }
        }
    }

    /// <summary>
    /// int型配列で値にアクセスするための共用体</summary>
    [StructLayout(LayoutKind.Explicit)]
    private struct UnionValueInt64
    {
        /// <summary>
        /// This is the same split as UnionValueUint64 but signed, so a half whose top bit is set
        /// reads back negative; for example, 0xFFFFFFFF in int1_val reads as -1. As with the other
        /// unions, indices other than 0 and 1 read 0 and drop writes.
        /// </summary>
        [FieldOffset(0)]
        public ulong ulong_val;

        [FieldOffset(0)]
        public int int0_val;

        [FieldOffset(4)]
        public int int1_val;

        public int this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return int0_val;
                    case 1: return int1_val;
                    default: return 0;
                }
            }
            set
            {
                switch (index)
                {
                    case 0: int0_val = value; break;
                    case 1: int1_val = value; break;
                }
            }
        }
    }


    /// <summary>
    /// 32bit値を保持するクラス</summary>
    public class Param32S_value
    {
        /// <summary> 変換された値</summary>
        private UnionValue32 val_a;

        /// <summary> ランダム値</summary>
        private uint val_b;

        /// <summary>
        //コンストラクタ</summary>
        public Param32S_value()
        {
            // ランダム値で初期化
            val_b = 0;
            // The key is built one byte at a time. Next(1, 255) returns 1 to 254, so no key byte
            // is ever 0x00 or 0xFF. For example, bytes 0x05, 0x80, 0x01 and 0xFE give the key
            // 0xFE018005.
            val_b |= (uint)random_obj.Next(1, 255);
            val_b |= (uint)random_obj.Next(1, 255) << 8;
            val_b |= (uint)random_obj.Next(1, 255) << 16;
            val_b |= (uint)random_obj.Next(1, 255) << 24;
        }

        /// <summary>
        /// int型値</summary>
        public int ValueInt
        {
            get
            {
                // 値を取り出して元に戻す
                UnionValue32 temp = new UnionValue32();
                temp.int_val = 0;
                // The stored bits are decoded into uint_val and then read as int from the same
                // four bytes, so the sign survives bit for bit. Storing -1 keeps 0xFFFFFFFF before
                // encoding, and the getter returns -1.
                temp.uint_val = _de_value_uint(this.val_a.uint_val, this.val_b);
                return temp.int_val;
            }
            set
            {
                // 値を変換して格納
                this.val_a.int_val = value;
                // The plain value is written through the int view first, and then the same memory
                // is replaced by its encoded uint bits. Because val_a is a field, both writes land
                // in the stored union and not in a copy.
                this.val_a.uint_val = _en_value_uint(this.val_a.uint_val, this.val_b);
            }
        }

        /// <summary>
        /// uint型値</summary>
        public uint ValueUint
        {
            get
            {
                // 値を取り出して元に戻す
                UnionValue32 temp = new UnionValue32();
                temp.uint_val = 0;
                // All three typed views read the same stored word, so a value set through one can
                // be read through another as reinterpreted bits. For example, after ValueInt = -1
                // this returns 4294967295.
                temp.uint_val = _de_value_uint(this.val_a.uint_val, this.val_b);
                return temp.uint_val;
            }
            set
            {
                // 値を変換して格納
                this.val_a.uint_val = value;
                this.val_a.uint_val = _en_value_uint(this.val_a.uint_val, this.val_b);
            }
        }

        /// <summary>
        /// float型の値</summary>
        public float ValueFloat
        {
            get
            {
                // 値を取り出して元に戻す
                UnionValue32 temp = new UnionValue32();
                temp.float_val = 0;
                // A float round-trips through its 32-bit IEEE pattern. For example, 1.0f is held
                // as the bits 0x3F800000 before encoding, and the same bits are turned back into
                // the float here.
                temp.uint_val = _de_value_uint(this.val_a.uint_val, this.val_b);
                return temp.float_val;
            }
            set
            {
                // 値を変換して格納
                this.val_a.float_val = value;
                this.val_a.uint_val = _en_value_uint(this.val_a.uint_val, this.val_b);
            }
        }

        /// <summary>
        /// byte型配列の値</summary>
        /// <param name="index">使用するインデックス</param>
        /// <returns>byte型の値</returns>
        public byte getValueByteArray(int index)
        {
            byte val = 0;
            UnionValue32 temp = new UnionValue32();
            temp.byte_array = new UnionValueByte32();
            // The whole word is decoded into a temporary union and one byte is picked from it. The
            // stored value is not changed, and an index outside 0 to 3 returns 0.
            temp.uint_val = _de_value_uint(this.val_a.uint_val, this.val_b);
            val = temp.byte_array[index];
            return val;
        }

        /// <summary>
        /// byte型配列の値</summary>
        /// <param name="index">使用するインデックス</param>
        /// <param name="val">設定する値</param>
        public void setValueByteArray(int index, byte val)
        {
            UnionValue32 temp = new UnionValue32();
            temp.byte_array = new UnionValueByte32();
            // This is a read-modify-write. The full word is decoded, one byte is replaced, and the
            // whole word is re-encoded, so the other three bytes keep their values. An index
            // outside 0 to 3 changes no byte and simply stores the same value again.
            temp.uint_val = _de_value_uint(this.val_a.uint_val, this.val_b);
            temp.byte_array[index] = val;
            this.val_a.uint_val = _en_value_uint(temp.uint_val, this.val_b);
        }
    }

    /// <summary>
    /// 64bit値を保持するクラス</summary>
    public class Param64S_value
    {
        /// <summary> 変換された値</summary>
        private UnionValue64 val_a;

        /// <summary> ランダム値</summary>
        private ulong val_b;

        /// <summary>
        //コンストラクタ</summary>
        public Param64S_value()
        {
            // ランダム値
            this.val_b = 0;
            // This builds the same kind of byte-wise key as the 32-bit holder, over eight bytes.
            // The (ulong) cast applies before the shift, so the shifts by 32 to 56 are done in
            // 64-bit arithmetic and are not lost to 32-bit int width.
            this.val_b |= (ulong)random_obj.Next(1, 255);
            this.val_b |= (ulong)random_obj.Next(1, 255) << 8;
            this.val_b |= (ulong)random_obj.Next(1, 255) << 16;
            this.val_b |= (ulong)random_obj.Next(1, 255) << 24;
            this.val_b |= (ulong)random_obj.Next(1, 255) << 32;
            this.val_b |= (ulong)random_obj.Next(1, 255) << 40;
            this.val_b |= (ulong)random_obj.Next(1, 255) << 48;
            this.val_b |= (ulong)random_obj.Next(1, 255) << 56;
        }

        /// <summary>
        /// long型の値</summary>
        public long ValueLong
        {
            get
            {
                // 値を取り出して元に戻す
                UnionValue64 temp = new UnionValue64();
                temp.long_val = 0;
                temp.ulong_val = 0;
                temp.uint_array = new UnionValueUint64();

                // Each 32-bit half is decoded on its own. Index 0 uses a key from the low half of
                // val_b, and index 1 uses val_b shifted right by 32; both are masked with
                // 0x0FFFFFFF. Every accessor in this class pairs the halves and keys the same way,
                // and any change must keep that pairing in both directions.
                temp.uint_array[0] = _de_value_uint(this.val_a.uint_array[0], (uint)(this.val_b & 0x0FFFFFFFL));
                temp.uint_array[1] = _de_value_uint(this.val_a.uint_array[1], (uint)((this.val_b >> 32) & 0x0FFFFFFFL));

                return temp.long_val;
            }
            set
            {
                // 値を変換して格納
                this.val_a.long_val = value;
                // The plain long is stored first, and then each half is encoded in place through
                // the uint_array indexer. This updates val_a only because val_a and its uint_array
                // member are fields, so the indexer setter runs on the stored struct itself.
                this.val_a.uint_array[0] = _en_value_uint(this.val_a.uint_array[0], (uint)(this.val_b & 0x0FFFFFFFL));
                this.val_a.uint_array[1] = _en_value_uint(this.val_a.uint_array[1], (uint)((this.val_b >> 32) & 0x0FFFFFFFL));
            }
        }

        /// <summary>
        /// ulong型の値</summary>
        public ulong ValueUlong
        {
            get
            {
                // 値を取り出して元に戻す
                UnionValue64 temp = new UnionValue64();
                temp.ulong_val = 0;
                temp.uint_array = new UnionValueUint64();

                // This getter shares the stored bits with ValueLong and ValueDouble, so a value
                // set as long -1 reads here as 18446744073709551615.
                temp.uint_array[0] = _de_value_uint(this.val_a.uint_array[0], (uint)(this.val_b & 0x0FFFFFFFL));
                temp.uint_array[1] = _de_value_uint(this.val_a.uint_array[1], (uint)((this.val_b >> 32) & 0x0FFFFFFFL));
                return temp.ulong_val;
            }
            set
            {
                // 値を変換して格納
                this.val_a.ulong_val = value;
                this.val_a.uint_array[0] = _en_value_uint(this.val_a.uint_array[0], (uint)(this.val_b & 0x0FFFFFFFL));
                this.val_a.uint_array[1] = _en_value_uint(this.val_a.uint_array[1], (uint)((this.val_b >> 32) & 0x0FFFFFFFL));
            }
        }

        /// <summary>
        /// double型の値</summary>
        public double ValueDouble
        {
            get
            {
                // 値を取り出して元に戻す
                UnionValue64 temp = new UnionValue64();
                temp.double_val = 0;
                temp.ulong_val = 0;
                temp.uint_array = new UnionValueUint64();

                // A double round-trips through its 64-bit pattern. For example, 1.0 is
                // 0x3FF0000000000000, which on a little-endian machine is a low half of 0 and a
                // high half of 0x3FF00000, each transformed with its own key.
                temp.uint_array[0] = _de_value_uint(this.val_a.uint_array[0], (uint)(this.val_b & 0x0FFFFFFFL));
                temp.uint_array[1] = _de_value_uint(this.val_a.uint_array[1], (uint)((this.val_b >> 32) & 0x0FFFFFFFL));
                return temp.double_val;
            }
            set
            {
                // 値を変換して格納
                this.val_a.double_val = value;
                this.val_a.uint_array[0] = _en_value_uint(this.val_a.uint_array[0], (uint)(this.val_b & 0x0FFFFFFFL));
                this.val_a.uint_array[1] = _en_value_uint(this.val_a.uint_array[1], (uint)((this.val_b >> 32) & 0x0FFFFFFFL));
            }
        }

        /// <summary>
        /// byte型配列の値</summary>
        /// <param name="index">配列インデックス</param>
        /// <returns>byte値</returns>
        public byte getValueByteArray(int index)
        {
            byte val = 0;
            UnionValue64 temp = new UnionValue64();
            temp.ulong_val = 0;
            temp.uint_array = new UnionValueUint64();
            temp.byte_array = new UnionValueByte64();

            // Both halves are decoded into the temporary union, and byte 0 to 7 of the combined 64
            // bits is read from it. Any other index returns 0.
            temp.uint_array[0] = _de_value_uint(this.val_a.uint_array[0], (uint)(this.val_b & 0x0FFFFFFFL));
            temp.uint_array[1] = _de_value_uint(this.val_a.uint_array[1], (uint)((this.val_b >> 32) & 0x0FFFFFFFL));

            val = temp.byte_array[index];
            return val;
        }

        /// <summary>
        /// byte型配列の値</summary>
        /// <param name="index">配列インデックス</param>
        /// <param name="val">設定する値</param>
        public void setValueByteArray(int index, byte val)
        {
            UnionValue64 temp = new UnionValue64();
            temp.uint_array = new UnionValueUint64();
            temp.byte_array = new UnionValueByte64();

            // Both halves are decoded, one byte is replaced, and both halves are re-encoded. A
            // byte write that falls in one half still rewrites the encoded form of the other half
            // with its unchanged value.
            temp.uint_array[0] = _de_value_uint(this.val_a.uint_array[0], (uint)(this.val_b & 0x0FFFFFFFL));
            temp.uint_array[1] = _de_value_uint(this.val_a.uint_array[1], (uint)((this.val_b >> 32) & 0x0FFFFFFFL));

            temp.byte_array[index] = val;

            this.val_a.uint_array[0] = _en_value_uint(temp.uint_array[0], (uint)(this.val_b & 0x0FFFFFFFL));
            this.val_a.uint_array[1] = _en_value_uint(temp.uint_array[1], (uint)((this.val_b >> 32) & 0x0FFFFFFFL));
        }

        /// <summary>
        /// uint型配列の値</summary>
        /// <param name="index">配列インデックス</param>
        /// <returns>uint型の値</returns>
        public uint getValueUintArray(int index)
        {
            uint val = 0;
            UnionValue64 temp = new UnionValue64();
            temp.ulong_val = 0;
            temp.uint_array = new UnionValueUint64();

            // Indices 0 and 1 return the two 32-bit halves after decoding; any other index returns
            // 0.
            temp.uint_array[0] = _de_value_uint(this.val_a.uint_array[0], (uint)(this.val_b & 0x0FFFFFFFL));
            temp.uint_array[1] = _de_value_uint(this.val_a.uint_array[1], (uint)((this.val_b >> 32) & 0x0FFFFFFFL));

            val = temp.uint_array[index];
            return val;
        }

        /// <summary>
        /// uint型配列の値</summary>
        /// <param name="index">配列インデックス</param>
        /// <param name="val">設定する値</param>
        public void setValueUintArray(int index, uint val)
        {
            UnionValue64 temp = new UnionValue64();
            temp.uint_array = new UnionValueUint64();

            // Replacing one half keeps the other. For example, with 0x1111111122222222 stored,
            // setValueUintArray(0, 5) leaves 0x1111111100000005 on a little-endian machine. An
            // index other than 0 or 1 re-stores the value unchanged.
            temp.uint_array[0] = _de_value_uint(this.val_a.uint_array[0], (uint)(this.val_b & 0x0FFFFFFFL));
            temp.uint_array[1] = _de_value_uint(this.val_a.uint_array[1], (uint)((this.val_b >> 32) & 0x0FFFFFFFL));
            temp.uint_array[index] = val;

            this.val_a.uint_array[0] = _en_value_uint(temp.uint_array[0], (uint)(this.val_b & 0x0FFFFFFFL));
            this.val_a.uint_array[1] = _en_value_uint(temp.uint_array[1], (uint)((this.val_b >> 32) & 0x0FFFFFFFL));
        }

        /// <summary>
        /// int型配列の値</summary>
        /// <param name="index">配列インデックス</param>
        /// <returns>int型の値</returns>
        public int getValueIntArray(int index)
        {
            int val = 0;
            UnionValue64 temp = new UnionValue64();
            temp.ulong_val = 0;
            temp.int_array = new UnionValueInt64();
            temp.uint_array = new UnionValueUint64();

            // Decoding goes through the uint view, while the result is read through the int view
            // of the same bytes. A half holding 0xFFFFFFFF therefore returns -1.
            temp.uint_array[0] = _de_value_uint(this.val_a.uint_array[0], (uint)(this.val_b & 0x0FFFFFFFL));
            temp.uint_array[1] = _de_value_uint(this.val_a.uint_array[1], (uint)((this.val_b >> 32) & 0x0FFFFFFFL));

            val = temp.int_array[index];
            return val;
        }

        /// <summary>
        /// int型配列の値</summary>
        /// <param name="index">配列インデックス</param>
        /// <param name="val">設定する値</param>
        public void setValueIntArray(int index, int val)
        {
            UnionValue64 temp = new UnionValue64();
            temp.int_array = new UnionValueInt64();
            temp.uint_array = new UnionValueUint64();

            // The signed half is written through int_array and re-encoded through uint_array.
            // Because both overlay the same bytes, the other half is kept exactly as it was
            // decoded.
            temp.uint_array[0] = _de_value_uint(this.val_a.uint_array[0], (uint)(this.val_b & 0x0FFFFFFFL));
            temp.uint_array[1] = _de_value_uint(this.val_a.uint_array[1], (uint)((this.val_b >> 32) & 0x0FFFFFFFL));

            temp.int_array[index] = val;

            this.val_a.uint_array[0] = _en_value_uint(temp.uint_array[0], (uint)(this.val_b & 0x0FFFFFFFL));
            this.val_a.uint_array[1] = _en_value_uint(temp.uint_array[1], (uint)((this.val_b >> 32) & 0x0FFFFFFFL));
        }
    }


    /// <summary>
    /// 32bit値を保持するクラスでint型として使用する</summary>
    public class ParamS_int : Param32S_value
    {
        /// <summary>
        //コンストラクタ</summary>
        public ParamS_int()
        {
        }

        /// <summary>
        //コンストラクタ</summary>
        public ParamS_int(int val)
        {
            // By the time this body runs, the base constructor has already drawn the key, so the
            // value is encoded with this instance's key. With the parameterless constructor, the
            // stored bits stay all zero, and reading gives 0 only while _de_value_uint maps 0 to
            // 0.
            this.Value = val;
        }

        /// <summary>
        /// int型の値</summary>
        public int Value
        {
            get { return base.ValueInt; }
            set { base.ValueInt = value; }
        }
    }

    /// <summary>
    /// 32bit値を保持するクラスでuint型として使用する</summary>
    public class ParamS_uint : Param32S_value
    {
        /// <summary>
        //コンストラクタ</summary>
        public ParamS_uint()
        {
        }

        /// <summary>
        //コンストラクタ</summary>
        public ParamS_uint(uint val)
        {
            this.Value = val;
        }

        /// <summary>
        /// uint型の値</summary>
        public uint Value
        {
            get { return base.ValueUint; }
            set { base.ValueUint = value; }
        }
    }

    /// <summary>
    /// 32bit値を保持するクラスでfloat型として使用する</summary>
    public class ParamS_float : Param32S_value
    {
        /// <summary>
        //コンストラクタ</summary>
        public ParamS_float()
        {
        }

        /// <summary>
        //コンストラクタ</summary>
        public ParamS_float(float val)
        {
            this.Value = val;
        }

        /// <summary>
        /// float型の値</summary>
        public float Value
        {
            get { return base.ValueFloat; }
            set { base.ValueFloat = value; }
        }
    }

    /// <summary>
    /// 64bit値を保持するクラスでlong型として使用する</summary>
    public class ParamS_long : Param64S_value
    {
        /// <summary>
        //コンストラクタ</summary>
        public ParamS_long()
        {
        }

        /// <summary>
        //コンストラクタ</summary>
        public ParamS_long(long val)
        {
            this.Value = val;
        }

        /// <summary>
        /// long型の値</summary>
        public long Value
        {
            get { return base.ValueLong; }
            set { base.ValueLong = value; }
        }
    }

    /// <summary>
    /// 64bit値を保持するクラスでulong型として使用する</summary>
    public class ParamS_ulong : Param64S_value
    {
        /// <summary>
        //コンストラクタ</summary>
        public ParamS_ulong()
        {
        }

        /// <summary>
        //コンストラクタ</summary>
        public ParamS_ulong(ulong val)
        {
            this.Value = val;
        }

        /// <summary>
        /// ulong型の値</summary>
        public ulong Value
        {
            get { return base.ValueUlong; }
            set { base.ValueUlong = value; }
        }
    }

    /// <summary>
    /// 64bit値を保持するクラスでdouble型として使用する</summary>
    public class ParamS_double : Param64S_value
    {
        /// <summary>
        //コンストラクタ</summary>
        public ParamS_double()
        {
        }

        /// <summary>
        //コンストラクタ</summary>
        public ParamS_double(double val)
        {
            this.Value = val;
        }

        /// <summary>
        /// double型の値</summary>
        public double Value
        {
            get { return base.ValueDouble; }
            set { base.ValueDouble = value; }
        }
    }

    /// <summary>
    /// 文字列を扱うクラス</summary>
    public class ParamS_string
    {
        /// <summary> データチェック用1</summary>
        private byte[] val_a;

        /// <summary> データチェック用2</summary>
        private byte[] val_b;

        /// <summary>
        //コンストラクタ</summary>
        public ParamS_string()
        {
        }

        /// <summary>
        //コンストラクタ</summary>
        public ParamS_string(string str)
        {
            this.setString(str);
        }

        /// <summary>
        /// 文字列をセットする処理</summary>
        /// <param name="str">文字列</param>
        private void setString(string str)
        {
            // Null clears the stored bytes, so Value then returns null. Any other string is stored
            // as its UTF-8 bytes, without the uint transform used by the numeric holders.
            if (str == null)
            {
                val_a = null;
                val_b = null;
                return;
            }
            this.val_a = System.Text.Encoding.UTF8.GetBytes(str);
            return;
        }

        /// <summary>
        /// 文字列の値</summary>
        public string Value
        {
            get
            {
                if (this.val_a == null)
                {
                    return null;
                }
                // The same UTF-8 bytes are decoded here, so valid Unicode text round-trips.
                // Unpaired surrogates are replaced during encoding and do not come back.
                string ret_val = System.Text.Encoding.UTF8.GetString(this.val_a);
                return ret_val;
            }
            set { this.setString(value); }
        }
    }

    /// <summary>
    /// int型の値の配列を扱うクラス</summary>
    public class ParamS_int_array
    {
        /// <summary> 使用する配列</summary>
        private ParamS_int[] val_list;

        /// <summary>
        //コンストラクタ</summary>
        public ParamS_int_array(int array_num)
        {
            // Each slot gets its own ParamS_int and therefore its own key. Writing 0 immediately
            // means every slot holds an encoded zero, so a new array reads 0 at every index.
            this.val_list = new ParamS_int[array_num];
            for (int i = 0; i < this.val_list.Length; i++)
            {
                this.val_list[i] = new ParamS_int();
                this.val_list[i].Value = 0;
            }
        }

        /// <summary>
        /// int型配列の値</summary>
        /// <param name="index">配列インデックス</param>
        /// <returns>int型の値</returns>
        public int this[int index]
        {
            // An index outside 0 to array_num - 1 throws IndexOutOfRangeException from the backing
            // array before any decoding happens.
            get { return this.val_list[index].Value; }
            set { this.val_list[index].Value = value; }
        }
    }

    /// <summary>
    /// 文字列の配列を扱うクラス</summary>
    public class ParamS_string_array
    {
        /// <summary> 使用する配列</summary>
        private ParamS_string[] val_list;

        /// <summary>
        //コンストラクタ</summary>
        public ParamS_string_array(int array_num)
        {
            this.val_list = new ParamS_string[array_num];
            for (int i = 0; i < this.val_list.Length; i++)
            {
                // Slots start as empty strings, so an untouched slot reads as empty and not as
                // null. Assigning null later makes that slot return null.
                this.val_list[i] = new ParamS_string(string.Empty);
            }
        }

        /// <summary>
        //文字列配列の値</summary>
        /// <param name="index">文字列配列インデックス</param>
        /// <returns>文字列</returns>
        public string this[int index]
        {
            get { return this.val_list[index].Value; }
            set { this.val_list[index].Value = value; }
        }
    }

    /// <summary>
    /// 32bit値で値にアクセスするための共用体</summary>
    [StructLayout(LayoutKind.Explicit)]
    private struct UnionValue32
    {
        /// <summary> int型で値を使うための変数</summary>
        [FieldOffset(0)]
        public int int_val;

        /// <summary> uint型で値を使うための変数</summary>
        [FieldOffset(0)]
        public uint uint_val;

        /// <summary> float型で値を使うための変数</summary>
        [FieldOffset(0)]
        public float float_val;

        /// <summary> byte型配列で値を使うための変数</summary>
        [FieldOffset(0)]
        public UnionValueByte32 byte_array;
    }

    /// <summary>
    /// 64bit値で値にアクセスするための共用体</summary>
    [StructLayout(LayoutKind.Explicit)]
    private struct UnionValue64
    {
        /// <summary> long型で値を使うための変数</summary>
        [FieldOffset(0)]
        public long long_val;

        /// <summary> ulong型で値を使うための変数</summary>
        [FieldOffset(0)]
        public ulong ulong_val;

        /// <summary> double型で値を使うための変数</summary>
        [FieldOffset(0)]
        public double double_val;

        /// <summary> byte型配列で値を使うための変数</summary>
        [FieldOffset(0)]
        public UnionValueByte64 byte_array;

        /// <summary> uint型配列で値を使うための変数</summary>
        [FieldOffset(0)]
        public UnionValueUint64 uint_array;

        /// <summary> int型配列で値を使うための変数</summary>
        [FieldOffset(0)]
        public UnionValueInt64 int_array;
    }
}
