-- Stand-in for the Dossier SQL Server database DB1 (PostgreSQL, reached through the SQL Server stand-in):
-- the tables that the other files share (organisations, schools, grades, school years, students, registrations),
-- the code lists, band reserve counts, and the procedures for lookups and band reserve funding.
-- school_id in registrations and syncs is the PowerSchool school number (tbl_schools.ps_school_id);
-- grade_id is the PowerSchool grade level (0 = kindergarten).

CREATE TABLE tbl_top_orgs (top_org_id int PRIMARY KEY, auth_cd varchar(10), org_name varchar(100));
CREATE TABLE tbl_schools (school_id int PRIMARY KEY, ps_school_id int, top_org_id int, school_name varchar(100),
    low_grade int, high_grade int);
CREATE TABLE tbl_grades (grade_id int PRIMARY KEY, grade_name varchar(20));
CREATE TABLE tbl_school_years (top_org_id int, school_year int, school_year_name varchar(20), PRIMARY KEY (top_org_id, school_year));
CREATE TABLE ems_students (student_id serial PRIMARY KEY, ps_student_id int, top_org_id int, f_name varchar(50), l_name varchar(50),
    m_initial varchar(50), dob timestamp, gender boolean, prov_id varchar(20));
CREATE TABLE ems_student_registration (student_reg_id serial PRIMARY KEY, student_id int, school_year int, school_id int,
    grade_id int, home_room varchar(20), enroll_status char(1), top_org_id int);
CREATE TABLE tbl_spe_edu_codes (code varchar(10) PRIMARY KEY, code_name varchar(100));
CREATE TABLE tbl_support_types (support_type_id int PRIMARY KEY, support_type_name varchar(100));
CREATE TABLE tbl_band_reserve_annual_sum (auth_cd varchar(10), school_year int, ps_school_id int, code int, num int,
    PRIMARY KEY (auth_cd, school_year, ps_school_id, code));

-- lookups
CREATE FUNCTION ems_get_schools() RETURNS SETOF tbl_schools LANGUAGE sql AS
$$ SELECT * FROM tbl_schools ORDER BY school_name $$;

CREATE FUNCTION ems_get_grades() RETURNS SETOF tbl_grades LANGUAGE sql AS
$$ SELECT * FROM tbl_grades ORDER BY grade_id $$;

CREATE FUNCTION ems_get_grades_by_school_id(school_id int) RETURNS SETOF tbl_grades LANGUAGE sql AS
$$ SELECT g.* FROM tbl_grades g JOIN tbl_schools s ON g.grade_id BETWEEN s.low_grade AND s.high_grade
   WHERE s.school_id = $1 ORDER BY g.grade_id $$;

CREATE FUNCTION ems_get_grade_by_ps_sch(top_org_id int, ps_school_id int) RETURNS SETOF tbl_grades LANGUAGE sql AS
$$ SELECT g.* FROM tbl_grades g JOIN tbl_schools s ON g.grade_id BETWEEN s.low_grade AND s.high_grade
   WHERE s.top_org_id = $1 AND s.ps_school_id = $2 ORDER BY g.grade_id $$;

CREATE FUNCTION ems_get_ps_schools_by_org(top_org_id int) RETURNS SETOF tbl_schools LANGUAGE sql AS
$$ SELECT * FROM tbl_schools s WHERE s.top_org_id = $1 AND s.ps_school_id IS NOT NULL ORDER BY s.school_name $$;

CREATE FUNCTION ems_get_school_years_by_org(top_org_id int) RETURNS SETOF tbl_school_years LANGUAGE sql AS
$$ SELECT * FROM tbl_school_years y WHERE y.top_org_id = $1 ORDER BY y.school_year DESC $$;

CREATE FUNCTION ems_get_school_year_list(auth_cd varchar) RETURNS SETOF tbl_school_years LANGUAGE sql AS
$$ SELECT y.* FROM tbl_school_years y JOIN tbl_top_orgs o ON o.top_org_id = y.top_org_id
   WHERE o.auth_cd = $1 ORDER BY y.school_year DESC $$;

CREATE FUNCTION ems_get_spe_edu_codes() RETURNS SETOF tbl_spe_edu_codes LANGUAGE sql AS
$$ SELECT * FROM tbl_spe_edu_codes ORDER BY code $$;

CREATE FUNCTION ems_get_support_types() RETURNS SETOF tbl_support_types LANGUAGE sql AS
$$ SELECT * FROM tbl_support_types ORDER BY support_type_id $$;

-- funding: students of a band reserve per school and year, saved anew on each call
CREATE FUNCTION ems_save_band_reserve_annual_sum(code int, ps_school_id int, school_year int, num int, auth_cd varchar)
RETURNS void LANGUAGE sql AS
$$ INSERT INTO tbl_band_reserve_annual_sum (auth_cd, school_year, ps_school_id, code, num) VALUES ($5, $3, $2, $1, $4)
   ON CONFLICT (auth_cd, school_year, ps_school_id, code) DO UPDATE SET num = EXCLUDED.num $$;
