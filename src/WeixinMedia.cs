/*
 * Holds one media item as three get/set properties backed by private fields, with no validation:
 * its type, media ID and creation time.
 */
using System;
using System.Web;

namespace WechatTest
{
    public class WeixinMedia
    {
        #region 类型
        private string type;
        /// <summary>
        /// 消息类型
        /// image、video、voice、thumb、news
        /// </summary>
        public string Type
        {
            get { return type; }
            set { type = value; }
        }
        #endregion

        #region MediaID
        private string mediaID;
        /// <summary>
        /// MediaID
        /// </summary>
        public string MediaID
        {
            get { return mediaID; }
            set { mediaID = value; }
        }
        #endregion

        #region 创建时间
        /// <summary>
        /// Stored as an int; Timestamp2DateTime takes a long, so the value widens without a cast.
        /// </summary>
        private int createAt;
        /// <summary>
        /// 创建时间
        /// </summary>
        public int CreateAt
        {
            get { return createAt; }
            set { createAt = value; }
        }
        #endregion
    }
}
