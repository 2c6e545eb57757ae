using System.IO;

namespace PelroRia.CheckClass
{
    /// <summary>
    /// 用于计算CRC32
    /// </summary>
    public class CRC32
    {
        #region 变量声明

        /// <summary>
        /// Filled on every GetCrc32 call, not in the constructor.
        /// </summary>
        private readonly uint[] Crc32Table; //一个包含了所有256个字节组合的CRC值数组 
        protected uint _HashValue;
        /// <summary>
        /// The register starts at all ones and is inverted at the end, as standard CRC-32 requires.
        /// </summary>
        protected uint _SeedValue = 0xFFFFFFFF;

        /// <summary>
        /// 校验和计算的初始值。
        /// </summary>
        public uint SeedValue
        {
            get { return _SeedValue; }
            set { _SeedValue = value; }
        }

        /// <summary>
        /// 获取调用方法后的最后计算结果。
        /// </summary>
        /// <value>
        /// <now>返回值：</now>
        /// <para>32位校验和值。</para>
        /// </value>
        public uint HashUint32Value
        {
            get { return _HashValue; }
        }

        /// <summary>
        /// 创建多项式。
        /// </summary>
        /// <value>已移位的多项式。</value>
        protected uint Polynomial
        {
            // This is the reflected CRC-32 polynomial, the same constant GetCrc32 uses.
            get { return 0xedb88320; }
        }

        #endregion

        #region 使用务必做详细解释

        ///<summary>
        ///计算文件CRC32值  
        ///不管文件大小如何,余数始终是32位的,文件大小仅和计算时间有关  
        ///</summary>
        /// <param name="file">文件流对象</param>
        /// <returns>CRC32值</returns>
        public uint GetCrc32(Stream file)
        {
            int i, len;

            uint accum = 0;
            byte[] buffer = new byte[262144]; //定义一个256KB缓存，如果文件大于256KB则多次读入

            //使用256KB缓存能有效的减少查表的次数  
            for (i = 0; i < 256; i++)
            {
                // Each entry is the CRC of byte i processed one bit at a time, low bit first.
                accum = (uint)i;
                for (int j = 8; j > 0; j--)
                {
                    if ((accum & 1) == 1)
                        accum = (accum >> 1) ^ 0xEDB88320;
                    else
                        accum >>= 1;
                } //这是算法核心第一步,计算256个可能的CRC值  

                Crc32Table[i] = accum;
                //使用数组保存这些加工过的值,也就是CRC值,这是提高性能的措施  

                //这是一个简化方法  通过移位和异或得到,0xEDB88320是一个特定的值  
            }

            // _HashValue keeps the register before the final inversion, and HashUint32Value
            // returns it in that form.
            _HashValue = _SeedValue;
            do
            {
                //循环读取目标文件内容,判断文件大小,如果大于256KB则每次读取256KB  
                len = file.Read(buffer, 0, 262144);
                //256KB=256*1024B=262144 char->byte  
                //当文件大小不是256KB的倍数时将剩余字节全部读取  

                /*为什么要分成N个256KB,而不是直接读整个文件?  
                 * ①如果文件过大内存会爆,32位的系统,进程最多也就2G的内存  */

                //读取范围0-256KB  
                for (i = 0; i < len; i++)
                {
                    // The low register byte XOR the input byte picks the table entry, which is
                    // then XORed into the register shifted right by 8.
                    _HashValue = ((_HashValue >> 8) & 0xFFFFFF) ^ Crc32Table[(_HashValue & 0xFF) ^ buffer[i]];
                    //-->  ((CRC右移8) AND 十六进制0xFFFFFF) XOR (查表((CRC AND 十六进制0xFF) XOR 当前字节))  
                }
            } while (len == 262144); //如果读取到的字符数等于256KB则继续 

            // The stream must be seekable. Rewinding lets the caller read it again.
            file.Position = 0; //将当前位置设为流的起始位置 

            // For an empty stream the register stays 0xFFFFFFFF, so the result is 0.
            return ~_HashValue; //~逻辑运算符 取反  
        }

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public CRC32()
        {
            Crc32Table = new uint[256];
        }
    }
}
