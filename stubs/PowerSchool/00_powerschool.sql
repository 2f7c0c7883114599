-- Stand-in for PowerSchool's Oracle database: the tables and columns that PritaFen's ODBC statements read,
-- in schema ps (on the search path, so unqualified names find them), with ps_mgmt.students and the Oracle
-- functions nvl, instr and ps_customfields.getcf. SYSDATE and ROWNUM are columns of the views spenrollments and terms.
CREATE SCHEMA ps;
CREATE SCHEMA ps_mgmt;
CREATE SCHEMA ps_customfields;
ALTER DATABASE powerschool SET search_path = ps, public;
SET search_path = ps, public;

CREATE TABLE schools (school_number int PRIMARY KEY, name varchar(80));
CREATE TABLE students (id int PRIMARY KEY, student_number varchar(20), schoolid int, grade_level int, enroll_status int DEFAULT 0,
    last_name varchar(50), first_name varchar(50), middle_name varchar(50), home_room varchar(20), dob date, gender varchar(1),
    entrydate date, exitdate date);
CREATE VIEW ps_mgmt.students AS SELECT * FROM ps.students;
CREATE TABLE gen (id int, cat varchar(20), name varchar(80), value varchar(80), valuet varchar(80));
CREATE TABLE spenrollment_rows (programid int, studentid int, gradelevel int, enter_date date, exit_date date DEFAULT '1900-01-01');
CREATE VIEW spenrollments AS SELECT *, localtimestamp(0) AS sysdate FROM spenrollment_rows;
CREATE TABLE virtualtablesdata (unique_id int PRIMARY KEY, foreignkey int, user_defined_date date, user_defined_date2 date, user_defined_text2 varchar(80));
CREATE TABLE ps_customfields.fieldvalues (table_name varchar(40), unique_id int, field_name varchar(40), value varchar(200));
CREATE TABLE studenttestscore (studentid int, studenttestid int, testscoreid int, numscore numeric);
CREATE TABLE ps_enrollment_reg (studentid int, schoolid int, grade_level int, entrydate date, exitdate date, entrycode varchar(20), exitcode varchar(20));
CREATE TABLE term_rows (id int PRIMARY KEY, yearid int, schoolid int, isyearrec int, firstday date, lastday date);
CREATE VIEW terms AS SELECT t.*, (SELECT count(*) FROM term_rows r WHERE r.yearid = t.yearid AND r.isyearrec = t.isyearrec AND r.id <= t.id) AS rownum FROM term_rows t;
CREATE TABLE calendar_day (schoolid int, date_value date, insession int DEFAULT 1);
CREATE TABLE cc (studentid int, course_number varchar(20), sectionid int, section_number varchar(10), dateenrolled date, dateleft date, schoolid int, termid int, teacherid int);
CREATE TABLE courses (course_number varchar(20) PRIMARY KEY, course_name varchar(80));
CREATE TABLE teachers (dcid int, id int PRIMARY KEY, teachernumber varchar(20), first_name varchar(50), middle_name varchar(50), last_name varchar(50),
    schoolid int, status int, title varchar(40), homeroom varchar(20), email_addr varchar(80), ssn varchar(20), home_phone varchar(20),
    school_phone varchar(20), street varchar(80), city varchar(40), state varchar(20), zip varchar(10));
CREATE TABLE pssis_adaadm_meeting_ptod (studentid int, current_grade_level int, attendancevalue numeric, membershipvalue numeric, calendardate date, current_school_abbreviation varchar(20));
CREATE TABLE pssis_adaadm_daily_ctod (LIKE pssis_adaadm_meeting_ptod);
CREATE TABLE ps_attendance_meeting (id int, studentid int, schoolid int, att_date date, attendance_codeid int, att_code varchar(50), att_mode_code varchar(25),
    insession int, count_for_ada int, presence_status_cd varchar(10));
CREATE TABLE ps_attendance_daily (LIKE ps_attendance_meeting);
CREATE TABLE attendance_code (id int PRIMARY KEY, calculate_adm_yn int, course_credit_points float8);
CREATE TABLE ps_membership_reg (studentid int, schoolid int, calendardate date, studentmembership int, calendarmembership int, grade_level int,
    dflt_att_mode_code varchar(20), fteid int, attendance_conversion_id int);
CREATE TABLE attendance_conversion_items (fteid int, attendance_conversion_id int, conversion_mode_code varchar(20), input_value int, attendance_value int);
CREATE TABLE reenrollments (studentid int, entrydate date, exitdate date);

CREATE FUNCTION nvl(a anyelement, b anyelement) RETURNS anyelement LANGUAGE sql IMMUTABLE AS 'SELECT coalesce(a, b)';
-- position of sub in s searching from pos, 0 when absent (Oracle instr)
CREATE FUNCTION instr(s text, sub text, pos int) RETURNS int LANGUAGE sql IMMUTABLE
    AS 'SELECT CASE strpos(substr(s, pos), sub) WHEN 0 THEN 0 ELSE strpos(substr(s, pos), sub) + pos - 1 END';
-- a custom field's value of a record of a (virtual) table
CREATE FUNCTION ps_customfields.getcf(tbl text, id int, field text) RETURNS text LANGUAGE sql STABLE
    AS 'SELECT value FROM ps_customfields.fieldvalues WHERE table_name = tbl AND unique_id = id AND field_name = field';
