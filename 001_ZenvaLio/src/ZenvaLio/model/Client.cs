namespace ZenvaLio.model
{
    /// <summary>
    /// 终端（同一注册码下的设备，/allRegisters 返回）
    /// </summary>
    public class Client
    {
        /// <summary>
        /// 终端名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 机器码
        /// </summary>
        public string machineCode { get; set; }
        /// <summary>
        /// 注册码
        /// </summary>
        public string registerCode { get; set; }
        /// <summary>
        /// 所属分组，多个用";"分隔
        /// </summary>
        public string groups { get; set; }
    }
}
