namespace deviceNameCfg.Model
{
    /// <summary>
    /// 系统设置
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Defaults used when no saved settings exist: admin/admin login, password not remembered,
        /// zone configuring and refreshing off, and all zones output.
        /// </summary>
        public Config()
        {
            RemPass = 0;
            Name = "admin";
            Password = "admin";
            IsCfgZone = false;
            IsFreshZone = false;
            IsOutPutZone = true;
        }
        /// <summary>
        /// 登陆用户名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 登陆密码
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// 是否记住密码
        /// </summary>
        public int RemPass { get; set; }
        /// <summary>
        /// 是否配置子防区
        /// </summary>
        public bool IsCfgZone { get; set; }
        /// <summary>
        /// 自动刷新子防区
        /// </summary>
        public bool IsFreshZone { get; set; }
        /// <summary>
        /// 是否输出所有防区
        /// </summary>
        public bool IsOutPutZone { get; set; }
    }
}
