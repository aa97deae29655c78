insert into LincenseList(LincenseNo,LincenseType,IsUse,StartTime,EndTime) values('PAID-0001',1,1,'2026-01-01 00:00:00','2099-12-31 23:59:59');
insert into LincenseList(LincenseNo,LincenseType,IsUse,StartTime,EndTime) values('TRIAL-OLD',0,1,'2026-01-01 00:00:00','2026-01-04 23:59:59');
insert into LincensePro(proid,lincenseid) values('PC-OLD',2);
