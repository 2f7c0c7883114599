-- Stand-in for the Dossier SQL Server database DB1 (PostgreSQL, reached through the SQL Server stand-in):
-- what the PowerSchool syncs store (special-education programme types, each student's yearly programme and
-- STAR levels, special-education counts per school and grade, home-room counts, school brief info),
-- the procedures that store it and the reports computed from it.
-- Programme and STAR levels go into ems_student_oneyear_profile (10_students.sql).
-- school_id is the PowerSchool school number; a report's school list holds Dossier school ids (tbl_schools.school_id).

CREATE TABLE tbl_student_edu_prgs_types (top_org_id int, school_year int, prg_id int, prg_name varchar(30), prg_order serial,
    PRIMARY KEY (top_org_id, school_year, prg_id));
-- special-education counts per school and grade, kept per month of the sync
CREATE TABLE tbl_student_edu_prgs (top_org_id int, school_year int, sum_month int, school_id int, grade_id int, flag smallint,
    grade_name varchar(20), regular int, prg1 int, prg2 int, prg3 int, prg4 int, prg5 int, prg6 int, prg7 int, prg8 int, prg9 int,
    prg10 int, prg11 int, prg12 int, total int, kg smallint, PRIMARY KEY (top_org_id, school_year, sum_month, school_id, grade_id, flag));
CREATE TABLE tbl_student_reg_home_room_sum (top_org_id int, school_year int, school_id int, grade_id int, home_room varchar(20),
    total int DEFAULT 0, sec_total int DEFAULT 0, kg smallint, PRIMARY KEY (top_org_id, school_year, school_id, grade_id, home_room));
CREATE TABLE tbl_ps_schoolbrief (top_org_id int, school_year int, school_number int, name varchar(80), address varchar(80),
    low_grade varchar(6), high_grade varchar(6), sortorder smallint, schoolphone varchar(20), schoolfax varchar(20), principal varchar(40),
    numberofstudents int, male_numberofstudents int, female_numberofstudents int, samson_number int, erminskin_number int,
    louisbull_number int, montana_number int, other_numberofstudents int, totalstaff int, teachernumber int, re_montana int,
    re_louisbull int, re_erminskin int, re_samson int, re_other int, begin_date timestamp, end_date timestamp,
    PRIMARY KEY (top_org_id, school_year, school_number));

-- special-education programme types (PowerSchool gen 'specprog') and the code list made from them
CREATE FUNCTION ems_synchronize_spec_prog_types(top_org_id int, school_year int, prg_id int, prg_name varchar) RETURNS void LANGUAGE sql AS
$$ INSERT INTO tbl_student_edu_prgs_types (top_org_id, school_year, prg_id, prg_name) VALUES ($1, $2, $3, $4)
   ON CONFLICT (top_org_id, school_year, prg_id) DO UPDATE SET prg_name = EXCLUDED.prg_name $$;

CREATE FUNCTION ems_sync_special_edu_codes_new(school_year int) RETURNS void LANGUAGE sql AS
$$ INSERT INTO tbl_spe_edu_codes (code, code_name) SELECT DISTINCT ON (prg_id) prg_id::varchar, prg_name
   FROM tbl_student_edu_prgs_types WHERE school_year = $1 ORDER BY prg_id
   ON CONFLICT (code) DO UPDATE SET code_name = EXCLUDED.code_name $$;

CREATE FUNCTION ems_sync_special_edu_codes() RETURNS void LANGUAGE sql AS
$$ SELECT ems_sync_special_edu_codes_new(max(school_year)) FROM tbl_student_edu_prgs_types $$;

-- each student's programme of a year
CREATE FUNCTION ems_synchronize_student_reg_profile_new(school_year int) RETURNS void LANGUAGE sql AS
$$ INSERT INTO ems_student_oneyear_profile (student_reg_id) SELECT student_reg_id FROM ems_student_registration r
   WHERE r.school_year = $1 ON CONFLICT DO NOTHING $$;

CREATE FUNCTION ems_synchronize_program_new(top_org_id int, school_year int, powerschool_stu_id int, program varchar) RETURNS void LANGUAGE sql AS
$$ INSERT INTO ems_student_oneyear_profile (student_reg_id, program) SELECT r.student_reg_id, $4 FROM ems_student_registration r JOIN ems_students s ON s.student_id = r.student_id
   WHERE r.top_org_id = $1 AND r.school_year = $2 AND s.ps_student_id = $3
   ON CONFLICT (student_reg_id) DO UPDATE SET program = EXCLUDED.program $$;

CREATE FUNCTION ems_update_program_comment_new(top_org_id int, school_year int, powerschool_stu_id int, program_comment varchar) RETURNS void LANGUAGE sql AS
$$ INSERT INTO ems_student_oneyear_profile (student_reg_id, program_comment) SELECT r.student_reg_id, $4 FROM ems_student_registration r JOIN ems_students s ON s.student_id = r.student_id
   WHERE r.top_org_id = $1 AND r.school_year = $2 AND s.ps_student_id = $3
   ON CONFLICT (student_reg_id) DO UPDATE SET program_comment = EXCLUDED.program_comment $$;

-- next year's registrations take this year's programme where they have none
CREATE FUNCTION ems_cr_stu_edu_prgs_next_year(top_org_id int, school_year int) RETURNS void LANGUAGE sql AS
$$ INSERT INTO ems_student_oneyear_profile (student_reg_id, program)
   SELECT n.student_reg_id, p.program FROM ems_student_registration r
   JOIN ems_student_oneyear_profile p ON p.student_reg_id = r.student_reg_id AND p.program IS NOT NULL
   JOIN ems_student_registration n ON n.student_id = r.student_id AND n.top_org_id = $1 AND n.school_year = $2 + 1
   WHERE r.top_org_id = $1 AND r.school_year = $2
   ON CONFLICT (student_reg_id) DO UPDATE SET program = EXCLUDED.program WHERE ems_student_oneyear_profile.program IS NULL $$;

-- STAR levels: test score 51 September, 52 November, 53 March, 54 June
CREATE FUNCTION ems_save_STAR_Level_from_ps_new(top_org_id int, school_year int, ps_student_id int, testscoreid int, starlevel varchar) RETURNS void LANGUAGE sql AS
$$ INSERT INTO ems_student_oneyear_profile AS p (student_reg_id, starlevel_sep, starlevel_nov, starlevel_march, starlevel_june)
   SELECT r.student_reg_id, CASE WHEN $4 = 51 THEN $5 END, CASE WHEN $4 = 52 THEN $5 END, CASE WHEN $4 = 53 THEN $5 END, CASE WHEN $4 = 54 THEN $5 END
   FROM ems_student_registration r JOIN ems_students s ON s.student_id = r.student_id
   WHERE r.top_org_id = $1 AND r.school_year = $2 AND s.ps_student_id = $3
   ON CONFLICT (student_reg_id) DO UPDATE SET starlevel_sep = coalesce(EXCLUDED.starlevel_sep, p.starlevel_sep),
       starlevel_nov = coalesce(EXCLUDED.starlevel_nov, p.starlevel_nov), starlevel_march = coalesce(EXCLUDED.starlevel_march, p.starlevel_march),
       starlevel_june = coalesce(EXCLUDED.starlevel_june, p.starlevel_june) $$;

-- special-education counts of the current month
CREATE FUNCTION ems_save_spe_edu_prgs_sum_new(top_org_id int, school_id int, grade_id int, flag smallint, grade_name varchar, regular int,
    prg1 int, prg2 int, prg3 int, prg4 int, prg5 int, prg6 int, prg7 int, prg8 int, prg9 int, prg10 int, prg11 int, prg12 int,
    total int, kg smallint, school_year int) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_student_edu_prgs WHERE top_org_id = $1 AND school_year = $21 AND sum_month = extract(month FROM current_date)
       AND school_id = $2 AND grade_id = $3 AND flag = $4;
   INSERT INTO tbl_student_edu_prgs VALUES ($1, $21, extract(month FROM current_date), $2, $3, $4, $5, $6,
       $7, $8, $9, $10, $11, $12, $13, $14, $15, $16, $17, $18, $19, $20) $$;

CREATE FUNCTION ems_spe_edu_prgs_sum_0_to_null(top_org_id int, school_year int) RETURNS void LANGUAGE sql AS
$$ UPDATE tbl_student_edu_prgs SET prg1 = nullif(prg1, 0), prg2 = nullif(prg2, 0), prg3 = nullif(prg3, 0), prg4 = nullif(prg4, 0),
       prg5 = nullif(prg5, 0), prg6 = nullif(prg6, 0), prg7 = nullif(prg7, 0), prg8 = nullif(prg8, 0), prg9 = nullif(prg9, 0),
       prg10 = nullif(prg10, 0), prg11 = nullif(prg11, 0), prg12 = nullif(prg12, 0)
   WHERE top_org_id = $1 AND school_year = $2 $$;

-- the year's programme types (prg1..prg12 in this order) and the counts of the latest month synced, per school and grade
CREATE FUNCTION ems_get_current_year_edu_prgs_sum_new(top_org_id int, flag smallint, school_year int, school_ids varchar)
RETURNS SETOF refcursor LANGUAGE plpgsql AS
$$ DECLARE types refcursor := 'types'; sums refcursor := 'sums';
BEGIN
    OPEN types FOR SELECT t.prg_id, t.prg_name FROM tbl_student_edu_prgs_types t
        WHERE t.top_org_id = $1 AND t.school_year = $3 ORDER BY t.prg_order LIMIT 12;
    RETURN NEXT types;
    OPEN sums FOR SELECT s.school_id AS dos_school_id, s.school_name, p.school_id, p.grade_id, p.grade_name, p.regular,
            p.prg1, p.prg2, p.prg3, p.prg4, p.prg5, p.prg6, p.prg7, p.prg8, p.prg9, p.prg10, p.prg11, p.prg12, p.total, p.kg
        FROM tbl_student_edu_prgs p JOIN tbl_schools s ON s.ps_school_id = p.school_id AND s.top_org_id = p.top_org_id
        WHERE p.top_org_id = $1 AND p.flag = $2 AND p.school_year = $3 AND s.school_id::text = ANY (string_to_array($4, ','))
            AND p.sum_month = (SELECT max(sum_month) FROM tbl_student_edu_prgs m WHERE m.top_org_id = $1 AND m.school_year = $3)
        ORDER BY s.school_name, p.grade_id;
    RETURN NEXT sums;
END $$;

-- per month of the year and school: the counts summed over the grades
CREATE FUNCTION ems_get_current_year_edu_prgs_sum_by_month_new(top_org_id int, flag smallint, school_year int, school_list varchar)
RETURNS TABLE (sum_month int, dos_school_id int, school_name varchar, regular bigint, prg1 bigint, prg2 bigint, prg3 bigint, prg4 bigint,
    prg5 bigint, prg6 bigint, prg7 bigint, prg8 bigint, prg9 bigint, prg10 bigint, prg11 bigint, prg12 bigint, total bigint) LANGUAGE sql AS
$$ SELECT p.sum_month, s.school_id, s.school_name, sum(p.regular), sum(p.prg1), sum(p.prg2), sum(p.prg3), sum(p.prg4), sum(p.prg5),
       sum(p.prg6), sum(p.prg7), sum(p.prg8), sum(p.prg9), sum(p.prg10), sum(p.prg11), sum(p.prg12), sum(p.total)
   FROM tbl_student_edu_prgs p JOIN tbl_schools s ON s.ps_school_id = p.school_id AND s.top_org_id = p.top_org_id
   WHERE p.top_org_id = $1 AND p.flag = $2 AND p.school_year = $3 AND s.school_id::text = ANY (string_to_array($4, ','))
   GROUP BY p.sum_month, s.school_id, s.school_name
   ORDER BY (p.sum_month + 4) % 12, s.school_name $$;

-- home-room counts: active students (total) and those with a class section today (sec_total)
CREATE FUNCTION ems_save_student_reg_home_room_sum(top_org_id int, school_year int, school_id int, grade_id int, home_room varchar, total int, kg smallint)
RETURNS void LANGUAGE sql AS
$$ INSERT INTO tbl_student_reg_home_room_sum (top_org_id, school_year, school_id, grade_id, home_room, total, kg) VALUES ($1, $2, $3, $4, $5, $6, $7)
   ON CONFLICT (top_org_id, school_year, school_id, grade_id, home_room) DO UPDATE SET total = EXCLUDED.total $$;

CREATE FUNCTION ems_save_student_reg_home_room_sec_sum(top_org_id int, school_year int, school_id int, grade_id int, home_room varchar, sec_total int, kg smallint)
RETURNS void LANGUAGE sql AS
$$ INSERT INTO tbl_student_reg_home_room_sum (top_org_id, school_year, school_id, grade_id, home_room, sec_total, kg) VALUES ($1, $2, $3, $4, $5, $6, $7)
   ON CONFLICT (top_org_id, school_year, school_id, grade_id, home_room) DO UPDATE SET sec_total = EXCLUDED.sec_total $$;

CREATE FUNCTION ems_get_student_reg_sum_with_home_room(top_org_id int, school_year int, school_list varchar)
RETURNS TABLE (dos_school_id int, school_name varchar, school_id int, grade_id int, home_room varchar, total int, sec_total int, kg smallint) LANGUAGE sql AS
$$ SELECT s.school_id, s.school_name, h.school_id, h.grade_id, h.home_room, h.total, h.sec_total, h.kg
   FROM tbl_student_reg_home_room_sum h JOIN tbl_schools s ON s.ps_school_id = h.school_id AND s.top_org_id = h.top_org_id
   WHERE h.top_org_id = $1 AND h.school_year = $2 AND s.school_id::text = ANY (string_to_array($3, ','))
   ORDER BY s.school_name, h.grade_id, h.home_room $$;

-- school brief info of a year; the year runs from September 1 to June 30
CREATE FUNCTION ems_save_ps_brief_to_dos(top_org_id int, school_number int, name varchar, address varchar, low_grade varchar, high_grade varchar,
    sortorder smallint, schoolphone varchar, schoolfax varchar, principal varchar, numberofstudents int, male_numberofstudents int,
    female_numberofstudents int, samson_number int, erminskin_number int, louisbull_number int, montana_number int, other_numberofstudents int,
    totalstaff int, teachernumber int, re_montana int, re_louisbull int, re_erminskin int, re_samson int, re_other int, school_year int)
RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_ps_schoolbrief WHERE top_org_id = $1 AND school_year = $26 AND school_number = $2;
   INSERT INTO tbl_ps_schoolbrief VALUES ($1, $26, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12, $13, $14, $15, $16, $17, $18, $19, $20,
       $21, $22, $23, $24, $25, make_date($26, 9, 1), make_date($26 + 1, 6, 30)) $$;
