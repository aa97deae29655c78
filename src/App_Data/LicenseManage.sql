create table LincenseList
(
    id int identity(1,1) primary key,
    LincenseNo varchar(100) not null,
    LincenseType int not null,
    IsUse int not null,
    StartTime datetime,
    EndTime datetime,
    isdelete int not null default 0
);
create table LincensePro
(
    proid varchar(500) not null,
    lincenseid int not null
);
