-- Stand-in for the Dossier SQL Server database DB1 (PostgreSQL, reached through the SQL Server stand-in):
-- what the PowerSchool syncs store for monthly enrolment and the nominal roll, entry/exit counts, daily enrolment,
-- student demographics and registrations, teachers and course enrolments, and attendance;
-- the procedures that store it and the reports computed from it.
-- school_id is the PowerSchool school number; a report's school list holds Dossier school ids (tbl_schools.school_id).

CREATE FUNCTION sync_in_school_list(top_org_id int, ps_school_id int, school_list varchar) RETURNS boolean LANGUAGE sql STABLE AS
$$ SELECT EXISTS (SELECT 1 FROM tbl_schools s WHERE s.ps_school_id = $2 AND ($1 IS NULL OR s.top_org_id = $1)
       AND s.school_id::text = ANY (string_to_array(replace($3, ' ', ''), ','))) $$;

-- monthly enrolment: students on a school day at each month's end (the current month: the day of the sync)
CREATE TABLE tbl_school_enrollment_sum (top_org_id int, school_id int, grade_id int, flag smallint, school_year int,
    sep_total int, oct_total int, nov_total int, dec_total int, jan_total int, feb_total int, mar_total int, apr_total int,
    may_total int, jun_total int, PRIMARY KEY (top_org_id, school_id, grade_id, flag, school_year));

CREATE FUNCTION ems_update_school_enrollment_sum_new(top_org_id int, school_id int, grade_id int, flag smallint, sep_total int,
    oct_total int, nov_total int, dec_total int, jan_total int, feb_total int, mar_total int, apr_total int, may_total int,
    jun_total int, school_year int) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_school_enrollment_sum e WHERE (e.top_org_id, e.school_id, e.grade_id, e.flag, e.school_year) = ($1, $2, $3, $4, $15);
   INSERT INTO tbl_school_enrollment_sum VALUES ($1, $2, $3, $4, $15, $5, $6, $7, $8, $9, $10, $11, $12, $13, $14) $$;

CREATE FUNCTION ems_get_current_year_monthly_enrollment(flag smallint, school_year int, top_org_id int, auth_cd varchar, schoolid int)
RETURNS TABLE (school_id int, school_name varchar, grade_id int, grade_name varchar, sep_total int, oct_total int, nov_total int,
    dec_total int, jan_total int, feb_total int, mar_total int, apr_total int, may_total int, jun_total int) LANGUAGE sql AS
$$ SELECT e.school_id, s.school_name, e.grade_id, g.grade_name, e.sep_total, e.oct_total, e.nov_total, e.dec_total, e.jan_total,
       e.feb_total, e.mar_total, e.apr_total, e.may_total, e.jun_total
   FROM tbl_school_enrollment_sum e LEFT JOIN tbl_schools s ON s.ps_school_id = e.school_id AND s.top_org_id = e.top_org_id
   LEFT JOIN tbl_grades g ON g.grade_id = e.grade_id
   WHERE e.flag = $1 AND e.school_year = $2 AND e.top_org_id = $3 AND coalesce($5, 0) IN (0, e.school_id)
   ORDER BY e.school_id, e.grade_id $$;

-- nominal roll (and budget) per school and grade of an authority, and the history it is saved into
CREATE TABLE tbl_nominal_roll (auth_cd varchar(10), school_id int, grade_id int, school_year int, nominal_roll int, budget int,
    PRIMARY KEY (auth_cd, school_id, grade_id, school_year));
CREATE TABLE tbl_enrolment_history (auth_cd varchar(10), school_id int, grade_id int, school_year int, nominal_roll int, budget int,
    saved_on timestamp DEFAULT now());

CREATE FUNCTION ems_save_nominal_roll(school_id int, grade_id int, school_year int, nominalroll int, budget int, auth_cd varchar)
RETURNS void LANGUAGE sql AS
$$ INSERT INTO tbl_nominal_roll VALUES ($6, $1, $2, $3, $4, $5) ON CONFLICT (auth_cd, school_id, grade_id, school_year)
   DO UPDATE SET nominal_roll = EXCLUDED.nominal_roll, budget = EXCLUDED.budget $$;

CREATE FUNCTION ems_save_nominalroll_to_enrolment_his(auth_cd varchar, sch_cd varchar, school_year int) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_enrolment_history h WHERE h.auth_cd = $1 AND h.school_id = $2::int AND h.school_year = $3;
   INSERT INTO tbl_enrolment_history (auth_cd, school_id, grade_id, school_year, nominal_roll, budget)
   SELECT n.auth_cd, n.school_id, n.grade_id, n.school_year, n.nominal_roll, n.budget FROM tbl_nominal_roll n
   WHERE n.auth_cd = $1 AND n.school_id = $2::int AND n.school_year = $3 $$;

-- the nominal roll beside the September enrolment that the monthly sync counted; then the saved history
CREATE FUNCTION ems_get_nominal_roll(school_year int, auth_cd varchar) RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE a refcursor; b refcursor;
BEGIN
    OPEN a FOR SELECT n.school_id, s.school_name, n.grade_id, g.grade_name, n.nominal_roll, n.budget, e.sep_total AS sep_enrolment
        FROM tbl_nominal_roll n LEFT JOIN tbl_top_orgs o ON o.auth_cd = n.auth_cd
        LEFT JOIN tbl_schools s ON s.ps_school_id = n.school_id AND s.top_org_id = o.top_org_id
        LEFT JOIN tbl_grades g ON g.grade_id = n.grade_id
        LEFT JOIN tbl_school_enrollment_sum e ON (e.top_org_id, e.school_id, e.grade_id, e.school_year, e.flag)
            = (o.top_org_id, n.school_id, n.grade_id, n.school_year, 0)
        WHERE n.school_year = $1 AND n.auth_cd = $2 ORDER BY n.school_id, n.grade_id;
    RETURN NEXT a;
    OPEN b FOR SELECT h.school_id, h.grade_id, h.nominal_roll, h.budget, h.saved_on FROM tbl_enrolment_history h
        WHERE h.school_year = $1 AND h.auth_cd = $2 ORDER BY h.school_id, h.grade_id;
    RETURN NEXT b;
END $$;

-- entry (E) and exit (X) counts per code; number<m> holds how many came or left after the end of month m
CREATE TABLE tbl_student_exit_entry_sum (top_org_id int, school_id int, grade_id int, school_year int, type char(1), code varchar(10),
    school_name varchar(100), grade_name varchar(20), code_name varchar(50), number9 int, number10 int, number11 int, number12 int,
    number1 int, number2 int, number3 int, number4 int, number5 int, number6 int);

CREATE FUNCTION ems_save_student_exit_entry_sum(school_id int, grade_id int, type char, school_name varchar, grade_name varchar,
    code varchar, codename varchar, number int, school_year int, top_org_id int) RETURNS void LANGUAGE sql AS
$$ INSERT INTO tbl_student_exit_entry_sum (top_org_id, school_id, grade_id, school_year, type, code, school_name, grade_name, code_name, number9)
   VALUES ($10, $1, $2, $9, $3, $6, $4, $5, $7, $8) $$;

-- so the count of a month is the difference of two columns
CREATE VIEW v_student_exit_entry_month AS
SELECT t.top_org_id, t.school_id, t.school_name, t.grade_id, t.grade_name, t.school_year, t.type, t.code, t.code_name, m.month,
    m.after_prev - coalesce(m.after_this, 0) AS num
FROM tbl_student_exit_entry_sum t CROSS JOIN LATERAL (VALUES (10, t.number9, t.number10), (11, t.number10, t.number11),
    (12, t.number11, t.number12), (1, t.number12, t.number1), (2, t.number1, t.number2), (3, t.number2, t.number3),
    (4, t.number3, t.number4), (5, t.number4, t.number5), (6, t.number5, t.number6)) m(month, after_prev, after_this)
WHERE m.after_prev IS NOT NULL;

CREATE FUNCTION sync_exit_entry(type char, top_org_id int, school_list varchar, school_year int)
RETURNS SETOF v_student_exit_entry_month LANGUAGE sql AS
$$ SELECT * FROM v_student_exit_entry_month v WHERE v.type = $1 AND v.school_year = $4 AND ($2 IS NULL OR v.top_org_id = $2)
       AND sync_in_school_list($2, v.school_id, $3) $$;

-- the reports: year totals per school and code; per school, grade and code (of the year or of one month);
-- per month (in school-year order), school and code, with or without grades
CREATE TYPE sync_ee_sum AS (school_id int, school_name varchar, code varchar, code_name varchar, num bigint);
CREATE TYPE sync_ee_grades AS (school_id int, school_name varchar, grade_id int, grade_name varchar, code varchar, code_name varchar, num bigint);
CREATE TYPE sync_ee_monthly AS (month int, school_id int, school_name varchar, grade_id int, code varchar, code_name varchar, num bigint);

CREATE FUNCTION sync_exit_entry_sum(type char, top_org_id int, school_list varchar, school_year int) RETURNS SETOF sync_ee_sum LANGUAGE sql AS
$$ SELECT v.school_id, v.school_name, v.code, v.code_name, sum(v.num) FROM sync_exit_entry($1, $2, $3, $4) v
   GROUP BY 1, 2, 3, 4 ORDER BY 1, 3 $$;
CREATE FUNCTION sync_exit_entry_grades(type char, top_org_id int, school_list varchar, school_year int, month int)
RETURNS SETOF sync_ee_grades LANGUAGE sql AS
$$ SELECT v.school_id, v.school_name, v.grade_id, v.grade_name, v.code, v.code_name, sum(v.num) FROM sync_exit_entry($1, $2, $3, $4) v
   WHERE $5 IS NULL OR v.month = $5 GROUP BY 1, 2, 3, 4, 5, 6 ORDER BY 1, 3, 5 $$;
CREATE FUNCTION sync_exit_entry_monthly(type char, top_org_id int, school_list varchar, school_year int, by_grade boolean)
RETURNS SETOF sync_ee_monthly LANGUAGE sql AS
$$ SELECT v.month, v.school_id, v.school_name, CASE WHEN $5 THEN v.grade_id END, v.code, v.code_name, sum(v.num)
   FROM sync_exit_entry($1, $2, $3, $4) v GROUP BY 1, 2, 3, 4, 5, 6 ORDER BY (v.month + 3) % 12, 2, 4, 5 $$;

CREATE FUNCTION ems_get_student_exit_sum(top_org_id int, school_list varchar, school_year int) RETURNS SETOF sync_ee_sum LANGUAGE sql AS
$$ SELECT * FROM sync_exit_entry_sum('X', $1, $2, $3) $$;
CREATE FUNCTION ems_get_student_entry_sum(top_org_id int, school_list varchar, school_year int) RETURNS SETOF sync_ee_sum LANGUAGE sql AS
$$ SELECT * FROM sync_exit_entry_sum('E', $1, $2, $3) $$;
CREATE FUNCTION ems_get_student_exit_sum_new2(school_list varchar, school_year int, top_org_id int) RETURNS SETOF sync_ee_grades LANGUAGE sql AS
$$ SELECT * FROM sync_exit_entry_grades('X', $3, $1, $2, NULL) $$;
CREATE FUNCTION ems_get_student_entry_sum_new2(school_list varchar, school_year int, top_org_id int) RETURNS SETOF sync_ee_grades LANGUAGE sql AS
$$ SELECT * FROM sync_exit_entry_grades('E', $3, $1, $2, NULL) $$;
CREATE FUNCTION ems_get_student_exit_sum_month(top_org_id int, school_list varchar, school_year int, month int)
RETURNS SETOF sync_ee_grades LANGUAGE sql AS $$ SELECT * FROM sync_exit_entry_grades('X', $1, $2, $3, $4) $$;
CREATE FUNCTION ems_get_student_entry_sum_month(top_org_id int, school_list varchar, school_year int, month int)
RETURNS SETOF sync_ee_grades LANGUAGE sql AS $$ SELECT * FROM sync_exit_entry_grades('E', $1, $2, $3, $4) $$;
CREATE FUNCTION ems_get_student_exit_sum_monthly(top_org_id int, school_list varchar, school_year int) RETURNS SETOF sync_ee_monthly
LANGUAGE sql AS $$ SELECT * FROM sync_exit_entry_monthly('X', $1, $2, $3, false) $$;
CREATE FUNCTION ems_get_student_entry_sum_monthly(school_id int, school_year int) RETURNS SETOF sync_ee_monthly
LANGUAGE sql AS $$ SELECT * FROM sync_exit_entry_monthly('E', NULL, $1::varchar, $2, false) $$;
CREATE FUNCTION ems_get_student_exit_sum_monthly_new2(school_list varchar, school_year int, top_org_id int) RETURNS SETOF sync_ee_monthly
LANGUAGE sql AS $$ SELECT * FROM sync_exit_entry_monthly('X', $3, $1, $2, true) $$;
CREATE FUNCTION ems_get_student_entry_sum_monthly_new2(school_list varchar, school_year int, top_org_id int) RETURNS SETOF sync_ee_monthly
LANGUAGE sql AS $$ SELECT * FROM sync_exit_entry_monthly('E', $3, $1, $2, true) $$;

-- daily enrolment per school and grade, and of it the students with a class section
CREATE TABLE tbl_daily_enrolment (top_org_id int, school_id int, grade_id int, calendar_date date, num int, num_assigned_sec int,
    PRIMARY KEY (top_org_id, school_id, grade_id, calendar_date));
CREATE TABLE tbl_stu_sec_assigned_sum (top_org_id int, school_year int, school_id int, grade_id int, month int, days int,
    avg_enrolled numeric(8, 1), avg_assigned numeric(8, 1), PRIMARY KEY (top_org_id, school_year, school_id, grade_id, month));

CREATE FUNCTION ems_save_daily_enrolment(top_org_id int, school_id int, grade_id int, calendar_date timestamp, num int)
RETURNS void LANGUAGE sql AS
$$ INSERT INTO tbl_daily_enrolment (top_org_id, school_id, grade_id, calendar_date, num) VALUES ($1, $2, $3, $4, $5)
   ON CONFLICT (top_org_id, school_id, grade_id, calendar_date) DO UPDATE SET num = EXCLUDED.num $$;

CREATE FUNCTION ems_save_daily_stu_assigned_sec(top_org_id int, school_id int, grade_id int, calendar_date timestamp, num_assigned_sec int)
RETURNS void LANGUAGE sql AS
$$ INSERT INTO tbl_daily_enrolment (top_org_id, school_id, grade_id, calendar_date, num_assigned_sec) VALUES ($1, $2, $3, $4, $5)
   ON CONFLICT (top_org_id, school_id, grade_id, calendar_date) DO UPDATE SET num_assigned_sec = EXCLUDED.num_assigned_sec $$;

-- monthly averages of a school year (September to August)
CREATE FUNCTION ems_update_stu_sec_assigned_sum(top_org_id int, school_year int) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_stu_sec_assigned_sum s WHERE s.top_org_id = $1 AND s.school_year = $2;
   INSERT INTO tbl_stu_sec_assigned_sum SELECT $1, $2, d.school_id, d.grade_id, extract(month FROM d.calendar_date), count(*),
       round(avg(coalesce(d.num, 0)), 1), round(avg(coalesce(d.num_assigned_sec, 0)), 1)
   FROM tbl_daily_enrolment d WHERE d.top_org_id = $1 AND d.calendar_date >= make_date($2, 9, 1) AND d.calendar_date < make_date($2 + 1, 9, 1)
   GROUP BY 3, 4, 5 $$;

-- a PowerSchool student's demographics: one Dossier student per organisation and PowerSchool id, whose id comes back
CREATE FUNCTION ems_save_student_profile_basic_info_new(f_name varchar, l_name varchar, m_initial varchar, dob timestamp, gender boolean,
    prov_id varchar, ps_student_id int, top_org_id int) RETURNS int LANGUAGE plpgsql AS $$
DECLARE id int;
BEGIN
    UPDATE ems_students s SET f_name = $1, l_name = $2, m_initial = $3, dob = $4, gender = $5, prov_id = $6
        WHERE s.ps_student_id = $7 AND s.top_org_id = $8 RETURNING s.student_id INTO id;
    IF id IS NULL THEN
        INSERT INTO ems_students (f_name, l_name, m_initial, dob, gender, prov_id, ps_student_id, top_org_id)
            VALUES ($1, $2, $3, $4, $5, $6, $7, $8) RETURNING student_id INTO id;
    END IF;
    RETURN id;
END $$;

-- the student's registration of the year (one a year)
CREATE FUNCTION ems_save_student_reg_info(student_id int, school_year int, school_id int, grade_id int, home_room varchar,
    enroll_status char, top_org_id int) RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    UPDATE ems_student_registration r SET school_id = $3, grade_id = $4, home_room = $5, enroll_status = $6, top_org_id = $7
        WHERE r.student_id = $1 AND r.school_year = $2;
    IF NOT FOUND THEN
        INSERT INTO ems_student_registration (student_id, school_year, school_id, grade_id, home_room, enroll_status, top_org_id)
            VALUES ($1, $2, $3, $4, $5, $6, $7);
    END IF;
END $$;

-- PowerSchool teachers and the students' math (M) and language (L) course enrolments
CREATE TABLE IF NOT EXISTS tbl_ps_teachers (top_org_id int, ps_teacherid int, lname varchar(30), fname varchar(30), mname varchar(30),
    PRIMARY KEY (top_org_id, ps_teacherid));
CREATE TABLE IF NOT EXISTS tbl_crs_enrollments (top_org_id int, school_year int, ps_student_id int, ps_course_number varchar(11),
    sectionid int, section_number varchar(10), dateenrolled timestamp, dateleft timestamp, ps_schoolid int, ps_termid int,
    ps_teacherid int, course_type char(1), deleted boolean DEFAULT false, PRIMARY KEY (top_org_id, school_year, ps_student_id, sectionid));

-- 0: saved
CREATE FUNCTION ems_ps_staff_sync(top_org_id int, lname varchar, fname varchar, mname varchar, ps_teacherid int) RETURNS int LANGUAGE sql AS
$$ INSERT INTO tbl_ps_teachers VALUES ($1, $5, $2, $3, $4) ON CONFLICT (top_org_id, ps_teacherid)
   DO UPDATE SET lname = EXCLUDED.lname, fname = EXCLUDED.fname, mname = EXCLUDED.mname;
   SELECT 0 $$;

CREATE FUNCTION ems_crs_enrl_set_deleted_flag(top_org_id int, school_year int) RETURNS void LANGUAGE sql AS
$$ UPDATE tbl_crs_enrollments c SET deleted = true WHERE c.top_org_id = $1 AND c.school_year = $2 $$;

CREATE FUNCTION ems_crs_enrl_delete_with_flag(top_org_id int, school_year int) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_crs_enrollments c WHERE c.top_org_id = $1 AND c.school_year = $2 AND c.deleted $$;

CREATE FUNCTION ems_crs_enrl_save(top_org_id int, ps_student_id int, ps_course_number varchar, sectionid int, section_number varchar,
    dateenrolled timestamp, dateleft timestamp, ps_schoolid int, ps_termid int, ps_teacherid int, course_type char, school_year int)
RETURNS void LANGUAGE sql AS
$$ INSERT INTO tbl_crs_enrollments VALUES ($1, $12, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, false)
   ON CONFLICT (top_org_id, school_year, ps_student_id, sectionid) DO UPDATE SET ps_course_number = EXCLUDED.ps_course_number,
       section_number = EXCLUDED.section_number, dateenrolled = EXCLUDED.dateenrolled, dateleft = EXCLUDED.dateleft,
       ps_schoolid = EXCLUDED.ps_schoolid, ps_termid = EXCLUDED.ps_termid, ps_teacherid = EXCLUDED.ps_teacherid,
       course_type = EXCLUDED.course_type, deleted = false $$;

-- attendance, phase 1: PowerSchool's attendance records (meeting and daily mode) and each student's daily membership
CREATE TABLE tbl_att_details (top_org_id int, id int, studentid int, schoolid int, att_date date, attendance_codeid int,
    att_code varchar(50), att_mode_code varchar(25), insession int, count_for_ada int, presence_status_cd varchar(10),
    code_membership int, course_credit_points float8, PRIMARY KEY (top_org_id, id, att_mode_code));
CREATE TABLE tbl_att_daily_info (top_org_id int, studentid int, schoolid int, calendardate date, studentmembership int,
    calendarmembership int, grade_level int, attendanceperiods int, att_mode varchar(20), PRIMARY KEY (top_org_id, studentid, calendardate));
-- phase 2 and the older PowerSchool ADA/ADM load: each student's attendance value (0 to 1) of a school day
CREATE TABLE tbl_student_attendances (top_org_id int, schoolid int, school_abbreviation varchar(6), grade_id int, home_room varchar(10),
    ps_studentid int, calendardate date, attendancevalue float8);
CREATE TABLE tbl_student_attendances_tmp (schoolid int, school_abbreviation varchar(6), grade_id int, home_room varchar(10),
    ps_studentid int, calendardate date, attendancevalue float8);
-- per student: days enrolled and attended in a period of a school year
CREATE TABLE tbl_student_att_sum (top_org_id int, school_year int, ps_studentid int, schoolid int, begindate date, enddate date,
    days_enrolled int, days_attended float8, att_rate numeric(5, 1), PRIMARY KEY (top_org_id, school_year, ps_studentid));

CREATE FUNCTION sync_attendance_delete_previous(startdate timestamp, enddate timestamp, top_org_id int) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_att_details a WHERE a.top_org_id = $3 AND a.att_date BETWEEN $1 AND $2 $$;

CREATE FUNCTION ems_att_save_details(org_id int, id int, studentid int, schoolid int, att_date timestamp, attendance_codeid int,
    att_code varchar, att_mode_code varchar, insession int, count_for_ada int, presence_status_cd char, code_membership int,
    course_credit_points float8) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_att_details a WHERE (a.top_org_id, a.id, a.att_mode_code) = ($1, $2, $8);
   INSERT INTO tbl_att_details VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, rtrim($11), $12, $13) $$;

CREATE FUNCTION ems_att_save_daily_info(org_id int, studentid int, schoolid int, calendardate timestamp, studentmembership int,
    calendarmembership int, grade_level int, attendanceperiods int, att_mode char) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_att_daily_info d WHERE (d.top_org_id, d.studentid, d.calendardate) = ($1, $2, $4);
   INSERT INTO tbl_att_daily_info VALUES ($1, $2, $3, $4, $5, $6, $7, $8, rtrim($9)) $$;

-- phase 2: a member's day is worth 1 less the share of its attendance periods marked absent
CREATE FUNCTION sync_attendance_phase_2(startdate timestamp, enddate timestamp, top_org_id int) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_student_attendances t WHERE t.top_org_id = $3 AND t.calendardate BETWEEN $1 AND $2;
   INSERT INTO tbl_student_attendances (top_org_id, schoolid, grade_id, ps_studentid, calendardate, attendancevalue)
   SELECT $3, d.schoolid, d.grade_level, d.studentid, d.calendardate, greatest(0, 1 - (SELECT count(*) FROM tbl_att_details a
       WHERE a.top_org_id = $3 AND a.studentid = d.studentid AND a.att_date = d.calendardate AND a.presence_status_cd = 'Absent')
       / greatest(d.attendanceperiods, 1)::float8)
   FROM tbl_att_daily_info d WHERE d.top_org_id = $3 AND d.calendardate BETWEEN $1 AND $2 AND d.studentmembership > 0 $$;

CREATE FUNCTION ems_sync_individual_stu_att(top_org_id int, school_year int, begindate timestamp, enddate timestamp) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_student_att_sum s WHERE s.top_org_id = $1 AND s.school_year = $2;
   INSERT INTO tbl_student_att_sum SELECT $1, $2, t.ps_studentid, max(t.schoolid), $3, $4, count(*), sum(t.attendancevalue),
       round(100 * sum(t.attendancevalue)::numeric / count(*), 1)
   FROM tbl_student_attendances t WHERE t.top_org_id = $1 AND t.calendardate BETWEEN $3 AND $4 GROUP BY t.ps_studentid $$;

-- the older load: PowerSchool's ADA/ADM rows into the temporary table, then over the production rows of the period
CREATE FUNCTION ems_save_student_attendance_tmp(schoolid int, school_abbreviation varchar, grade_id int, home_room varchar,
    ps_studentid int, calendardate timestamp, attendancevalue float8) RETURNS void LANGUAGE sql AS
$$ INSERT INTO tbl_student_attendances_tmp VALUES ($1, $2, $3, $4, $5, $6, $7) $$;

CREATE FUNCTION ems_move_att_tmp_to_product(begindate timestamp, enddate timestamp) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_student_attendances a WHERE a.calendardate BETWEEN $1 AND $2
       AND a.schoolid IN (SELECT t.schoolid FROM tbl_student_attendances_tmp t);
   INSERT INTO tbl_student_attendances SELECT (SELECT s.top_org_id FROM tbl_schools s WHERE s.ps_school_id = t.schoolid LIMIT 1), t.*
   FROM tbl_student_attendances_tmp t WHERE t.calendardate BETWEEN $1 AND $2 $$;
