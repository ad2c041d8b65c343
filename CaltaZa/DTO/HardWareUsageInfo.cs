/*
 * Carries one snapshot of host resource usage: CPU, memory, disk and network figures, most numeric
 * ones paired with a display string. Every property simply stores what it is given. Nothing here
 * computes a display string from its number, so whoever fills the object must keep each pair in
 * step.
 */
namespace CaltaZa.DTO
{
    public class HardWareUsageInfo
    {
        /// <summary>
        /// 硬件使用情况信息
        /// </summary>
        public HardWareUsageInfo()
        {

        }
        /// <summary>
        /// A decimal with no range check; the setter stores any value unchanged.
        /// </summary>
        private decimal _CpuUsage = 0;
        /// <summary>
        /// 设置CPU的使用率
        /// </summary>
        public decimal CpuUsage
        {
            get { return _CpuUsage; }
            set { _CpuUsage = value; }
        }

        /// <summary>
        /// A raw long count whose unit is whatever the filler uses. MemoryUsageHuman must be set
        /// separately to match it.
        /// </summary>
        private long _MemoryUsage = 0;
        /// <summary>
        /// 内存使用情况
        /// </summary>
        public long MemoryUsage
        {
            get { return _MemoryUsage; }
            set { _MemoryUsage = value; }
        }

        private string _MemoryUsageHuman = "";
        /// <summary>
        /// 内存使用
        /// </summary>
        public string MemoryUsageHuman
        {
            get { return _MemoryUsageHuman; }
            set { _MemoryUsageHuman = value; }
        }

        private decimal _DiskUsage = 0;
        /// <summary>
        /// 硬盘返回的使用情况
        /// </summary>
        public decimal DiskUsage
        {
            get { return _DiskUsage; }
            set { _DiskUsage = value; }
        }

        private long _DiskFreeSpace = 0;
        /// <summary>
        /// 硬盘剩余空间
        /// </summary>
        public long DiskFreeSpace
        {
            get { return _DiskFreeSpace; }
            set { _DiskFreeSpace = value; }
        }

        private string _DiskFreeSpaceHuman = "";
        /// <summary>
        /// 硬盘剩余空间(易读)
        /// </summary>
        public string DiskFreeSpaceHuman
        {
            get { return _DiskFreeSpaceHuman; }
            set { _DiskFreeSpaceHuman = value; }
        }

        private long _NetworkReceived = 0;
        /// <summary>
        /// 接收到的数据总和
        /// </summary>
        public long NetworkReceived
        {
            get { return _NetworkReceived; }
            set { _NetworkReceived = value; }
        }

        /// <summary>
        /// The network display strings start as "0B" or "0B/s", so they show a readable zero before
        /// the first update. The memory and disk display strings start empty.
        /// </summary>
        private string _NetworkReceivedHuman = "0B";
        /// <summary>
        /// 接收的数据(人易读)
        /// </summary>
        public string NetworkReceivedHuman
        {
            get { return _NetworkReceivedHuman; }
            set { _NetworkReceivedHuman = value; }
        }

        private long _NetworkSent = 0;
        /// <summary>
        /// 发送出去的数据总和
        /// </summary>
        public long NetworkSent
        {
            get { return _NetworkSent; }
            set { _NetworkSent = value; }
        }

        private string _NetworkSentHuman = "0B";
        /// <summary>
        /// 网络发送量(人易读)
        /// </summary>
        public string NetworkSentHuman
        {
            get { return _NetworkSentHuman; }
            set { _NetworkSentHuman = value; }
        }

        /// <summary>
        /// The speeds are separate fields from the NetworkReceived and NetworkSent totals. No
        /// property here derives a speed from a change in the totals.
        /// </summary>
        private long _NetworkUpSpeed = 0;
        /// <summary>
        /// 上传速度
        /// </summary>
        public long NetworkUpSpeed
        {
            get { return _NetworkUpSpeed; }
            set { _NetworkUpSpeed = value; }
        }

        private string _NetworkUpSpeedHuman = "0B/s";
        /// <summary>
        /// 上传速度(人易读)
        /// </summary>
        public string NetworkUpSpeedHuman
        {
            get { return _NetworkUpSpeedHuman; }
            set { _NetworkUpSpeedHuman = value; }
        }

        private long _NetworkDownSpeed = 0;
        /// <summary>
        /// 接收速度
        /// </summary>
        public long NetworkDownSpeed
        {
            get { return _NetworkDownSpeed; }
            set { _NetworkDownSpeed = value; }
        }

        private string _NetworkDownSpeedHuman = "0B/s";
        /// <summary>
        /// 接收速度
        /// </summary>
        public string NetworkDownSpeedHuman
        {
            get { return _NetworkDownSpeedHuman; }
            set { _NetworkDownSpeedHuman = value; }
        }

        /// <summary>
        /// Has no summary and no stated unit. It starts at 0 and is set only by callers.
        /// </summary>
        private long _UpdateTime = 0;
        public long UpdateTime
        {
            get { return _UpdateTime; }
            set { _UpdateTime = value; }
        }
    }
}
