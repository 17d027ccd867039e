-- The official accounts and their stored access tokens, read by WeixinHelper.GetAccessToken.
create table if not exists Dingyuehao
(
    AppID varchar(64) primary key,
    accesstoken varchar(512)
);
