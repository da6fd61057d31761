/*
 * Plain data classes for a library service: library records, settings for a paged database query,
 * access tokens, token activity logs, user accounts and user activity logs. Library, Paging,
 * TokenLog and UserLog only store values through get/set properties, with no checks. Token works
 * out whether it is still valid on each read by comparing the local clock with AuthTime plus
 * Timeout. The Token and User constructors fill in defaults (a new id and auth time, or a creation
 * time and state 1), which later setter calls can overwrite when a record is loaded.
 */
using System;

namespace Alvitia.Model
{
    //图书馆信息类
    public  class Library
    {
        /// <summary>
        /// Held as an int here, while User.LibraryId is a string, so matching a user to a library
        /// needs a conversion between the two.
        /// </summary>
        private int libraryId;

        //图书馆记录ID
        public int LibraryId
        {
            get { return libraryId; }
            set { libraryId = value; }
        }
        private string libraryName;

        //图书馆名称
        public string LibraryName
        {
            get { return libraryName; }
            set { libraryName = value; }
        }
        private string libraryCode;

        //图书馆编码
        public string LibraryCode
        {
            get { return libraryCode; }
            set { libraryCode = value; }
        }
        /// <summary>
        /// ProvinceId, CityId and DistrictId default to 0 when they are never assigned, and nothing
        /// here checks that they form a consistent region.
        /// </summary>
        private int provinceId;

        //图书馆所在区域用来组织Token所在的Domain来控制某些资源访问范围
        public int ProvinceId
        {
            get { return provinceId; }
            set { provinceId = value; }
        }
        private int cityId;

        //图书馆所在区域用来组织Token所在的Domain来控制某些资源访问范围
        public int CityId
        {
            get { return cityId; }
            set { cityId = value; }
        }
        private int districtId;

        //图书馆所在区域用来组织Token所在的Domain来控制某些资源访问范围
        public int DistrictId
        {
            get { return districtId; }
            set { districtId = value; }
        }
        private string address;

        //图书馆的详细地址
        public string Address
        {
            get { return address; }
            set { address = value; }
        }
        /// <summary>
        /// No status values are defined in this class; an unset library reads as 0.
        /// </summary>
        private int status;

        //图书馆状态
        public int Status
        {
            get { return status; }
            set { status = value; }
        }
    }

    //是一个通用的数据库分页查询类(目前支持SQLSERVER2005以上版本)
    public class Paging
    {
        /// <summary>
        /// Every Paging property stores its text exactly as assigned, with no checks, so any query
        /// built from them receives these strings unchanged.
        /// </summary>
        private string tables;

        //要查询的表名称或者表连接，最外面不需要加括号，请注意在表连接时候字段和表的命名需要以为一个唯一标识(可以是包含模式名如：a.ArticleId,或者是一个完整的别名如：ArticleId as SourceId)
        public string Tables
        {
            get { return tables; }
            set { tables = value; }
        }
        private string primaryKey;

        //要查询的表或者表连接的主键或者主字段，通常是一个递增的字段这对普通查询影响不大，但对于复杂的多表联合左右分页影响比较关键
        public string PrimaryKey
        {
            get { return primaryKey; }
            set { primaryKey = value; }
        }
        private string sortField;

        //排序的字段和方式aa desc,bb asc,cc ..(提示可以为多个或者一个字段及附加排序方式,排序可以为被查询表中的任意一个字段)
        public string SortField
        {
            get { return sortField; }
            set { sortField = value; }
        }
        /// <summary>
        /// No range is enforced, and an unset Paging object has PageIndex and PageSize both 0.
        /// </summary>
        private int pageIndex;

        //查询的页码 
        public int PageIndex
        {
            get { return pageIndex; }
            set { pageIndex = value; }
        }
        private int pageSize;

        //每页包含的数据数目
        public int PageSize
        {
            get { return pageSize; }
            set { pageSize = value; }
        }
        private string fields;

        //要返回的字段，默认为返回所有的字段使用通配符*，如果要用索引查询，那么只能返回此值中指定的字段
        public string Fields
        {
            get { return fields; }
            set { fields = value; }
        }
        private string filter;

        //查询条件,where
        public string Filter
        {
            get { return filter; }
            set { filter = value; }
        }
        /// <summary>
        /// Defaults to null, like the other string settings in this class.
        /// </summary>
        private string group;

        //分组条件,只能设置一个字段
        public string Group
        {
            get { return group; }
            set { group = value; }
        }
    }

    //Token类
    public class Token
    {
        /// <summary>
        /// Filled by the constructor, but the setter can replace it when a stored token is rebuilt.
        /// </summary>
        private string tokenId;

        //Token标志，随机生成
        public string TokenId
        {
            get { return tokenId; }
            set { tokenId = value; }
        }
        private string domain;

        //Token范围
        public string Domain
        {
            get { return domain; }
            set { domain = value; }
        }
        /// <summary>
        /// The constructor sets this from DateTime.Now, so it is local time, which matches the
        /// clock State compares against.
        /// </summary>
        private DateTime authTime;

        //认证时间,认证时间有修改后Token依旧会一直有效，
        public DateTime AuthTime
        {
            get { return authTime; }
            set { authTime = value; }
        }
        /// <summary>
        /// If never assigned, this stays 0, and State then reports 0 as soon as the clock moves
        /// past AuthTime. A negative value makes the token expire before it was issued.
        /// </summary>
        private int timeout;

        //Token有效时间（秒），token会在有效期内一直有效，如果认证时间修改长时间没有使用，token也会过期（过期时间并不采用数据库管理所以过期Token依旧会存在库中如果数据量太大需要单独做一个过期数据清零的机制）
        public int Timeout
        {
            get { return timeout; }
            set { timeout = value; }
        }
        /// <summary>
        /// Null until assigned, because the constructor does not create a User.
        /// </summary>
        private User user;

        //用户
        public User User
        {
            get { return user; }
            set { user = value; }
        }
        /// <summary>
        /// Token状态
        /// 0失效,1正常..
        /// </summary>
        public byte State
        {
            // Nothing is stored; the value is recomputed on each read. For example, AuthTime
            // 10:00:00 with Timeout 1800 gives 1 up to and including 10:30:00, because the test is
            // a strict greater-than, and 0 after that. Changing AuthTime or Timeout moves the
            // expiry at once.
            get
            {
                if (DateTime.Now > AuthTime.AddSeconds(Timeout))
                    return 0;
                else
                    return 1;
            }

        }
        /// <summary>
        /// Each new Token gets its own id and the current time as its auth time.
        /// </summary>
        public Token()
        {
            // The "N" format gives 32 hexadecimal digits with no hyphens, and ToUpper fixes the
            // letter case, so ids produced here always share one form.
            TokenId = Guid.NewGuid().ToString("N").ToUpper();
            AuthTime = DateTime.Now;
        }
    }

    //token动作记录类
    public class TokenLog
    {
        /// <summary>
        /// A long, while TokenId in the same log is a string.
        /// </summary>
        private long id;

        //Token动作ID
        public long Id
        {
            get { return id; }
            set { id = value; }
        }
        private string tokenId;

        //Token标志(不一定是有效的Token无效操作及认证waring级别以下不会放到实体中)
        public string TokenId
        {
            get { return tokenId; }
            set { tokenId = value; }
        }
        private string action;

        //正常action目前暂定为 Control/Action,warning action 暂定为(Auth,WarningAction,TokenOverTime,UserOverTime,NoAuth)
        public string Action
        {
            get { return action; }
            set { action = value; }
        }
        private string comment;

        //备注
        public string Comment
        {
            get { return comment; }
            set { comment = value; }
        }
        private string ip;

        //IP
        public string Ip
        {
            get { return ip; }
            set { ip = value; }
        }
        /// <summary>
        /// TokenLog has no constructor, so InTime stays DateTime.MinValue unless it is set.
        /// </summary>
        private DateTime inTime;

        //记录记录的时间
        public DateTime InTime
        {
            get { return inTime; }
            set { inTime = value; }
        }
    }

    //用户信息类
    public class User
    {
        private string userId;

        //用户登录ID(由登录名组成).
        public string UserId
        {
            get { return userId; }
            set { userId = value; }
        }
        /// <summary>
        /// The class stores whatever string is assigned and does no transformation.
        /// </summary>
        private string passowrd;

        //登录密码
        public string Passowrd
        {
            get { return passowrd; }
            set { passowrd = value; }
        }
        private string mobilePhone;

        //手机号码(手机号码可以用来登录跟UserId是一样的作用)
        public string MobilePhone
        {
            get { return mobilePhone; }
            set { mobilePhone = value; }
        }
        /// <summary>
        /// A string here, unlike the int Library.LibraryId.
        /// </summary>
        private string libraryId;

        //学校ID
        public string LibraryId
        {
            get { return libraryId; }
            set { libraryId = value; }
        }
        private string idCard;

        //身份证号码用来唯一区分一个人的识别码，也有可能只是设备,但是一个身份证号码只能关联一个安全码
        public string IdCard
        {
            get { return idCard; }
            set { idCard = value; }
        }
        private string readerCard;

        //阅读证号码
        public string ReaderCard
        {
            get { return readerCard; }
            set { readerCard = value; }
        }
        private string citizenCard;

        //公民社会证号码
        public string CitizenCard
        {
            get { return citizenCard; }
            set { citizenCard = value; }
        }
        private string email;

        //电子信箱
        public string Email
        {
            get { return email; }
            set { email = value; }
        }
        /// <summary>
        /// The constructor starts this at 1. No other values are defined in this class.
        /// </summary>
        private byte state;

        //账户状态
        public byte State
        {
            get { return state; }
            set { state = value; }
        }
        private string loginIp;

        //上次登录Ip
        public string LoginIp
        {
            get { return loginIp; }
            set { loginIp = value; }
        }
        /// <summary>
        /// DateTime.MinValue until assigned, so a user who has never logged in can be recognised by
        /// that value.
        /// </summary>
        private DateTime loginTime;

        //上次登录时间
        public DateTime LoginTime
        {
            get { return loginTime; }
            set { loginTime = value; }
        }
        private DateTime inTime;

        //账户创建时间
        public DateTime InTime
        {
            get { return inTime; }
            set { inTime = value; }
        }
        /// <summary>
        /// Gives each new user a creation time of now and a state of 1. Loading an existing account
        /// through the setters overwrites both.
        /// </summary>
        public User()
        {
            InTime = DateTime.Now;
            State = 1;
        }
    }

    //用户日志记录
    public class UserLog
    {
        /// <summary>
        /// UserLog has no constructor, so every field starts at its default. InTime below is
        /// DateTime.MinValue until set, unlike User.InTime.
        /// </summary>
        private long id;

        //日志Id
        public long Id
        {
            get { return id; }
            set { id = value; }
        }
        private string userId;

        //相关用户Id
        public string UserId
        {
            get { return userId; }
            set { userId = value; }
        }
        private string action;

        //日志记录的动作
        public string Action
        {
            get { return action; }
            set { action = value; }
        }
        private string comment;

        //备注
        public string Comment
        {
            get { return comment; }
            set { comment = value; }
        }
        private string ip;

        //Ip
        public string Ip
        {
            get { return ip; }
            set { ip = value; }
        }
        /// <summary>
        /// Local or UTC time can be assigned here. Nothing in this class fixes which one.
        /// </summary>
        private DateTime inTime;

        //记录时间
        public DateTime InTime
        {
            get { return inTime; }
            set { inTime = value; }
        }
    }
}
