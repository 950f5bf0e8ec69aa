create table dbfindsetui (ds_caller VARCHAR2(100), ds_whichui VARCHAR2(100), ds_findtoui VARCHAR2(1000), ds_dbcaption VARCHAR2(1000), ds_tables VARCHAR2(200));
create table datalistdetail (dld_id NUMBER, dld_caller VARCHAR2(100), dld_field VARCHAR2(100), dld_caption VARCHAR2(100), dld_table VARCHAR2(100));
create table form (fo_id NUMBER, fo_caller VARCHAR2(100));
create table formdetail (fd_foid NUMBER, fd_field VARCHAR2(100), fd_caption VARCHAR2(100), fd_table VARCHAR2(100));
create table detailgrid (dg_caller VARCHAR2(100), dg_field VARCHAR2(100), dg_caption VARCHAR2(100), dg_table VARCHAR2(100));
create table MaxNumbers (mn_tablename VARCHAR2(100), mn_number NUMBER);
create table configs (code VARCHAR2(100), caller VARCHAR2(100), data VARCHAR2(1000));
