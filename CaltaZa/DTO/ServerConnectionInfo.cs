namespace CaltaZa.DTO
{
    /// <summary>
    /// API策略环境连接信息
    /// </summary>
    public class ServerConnectionInfo
    {
        /// <summary>
        /// 环境名称
        /// </summary>
        public string ServerName { get; set; } = "";

        /// <summary>
        /// 服务器IP地址
        /// </summary>
        public string ServerIP { get; set; } = "";

        /// <summary>
        /// 服务器通讯端口
        /// </summary>
        public int ServerPort { get; set; } = 1819;

        /// <summary>
        /// 服务器通讯密钥
        /// </summary>
        public string ServerKey { get; set; } = "";
    }
}
