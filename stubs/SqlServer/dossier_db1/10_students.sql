-- Stand-in for the Dossier SQL Server database DB1 (PostgreSQL, reached through the SQL Server stand-in):
-- student records: registrations, profiles, yearly comments, interventions, current levels, kindergarten benchmarks,
-- marks (high school CTS, LA writing, math, LA reading), teacher class lists, attendance figures,
-- report schedules and the report conversion queue, registration edits. Notes: tbl_ps_interventions is the PowerSchool
-- intervention log that the intervention sync copies in; ps_rpt_interventions: ps_id is a PowerSchool school number (0: all),
-- type 0: all, incom/incoma include completed/active interventions, inactive includes students no longer enrolled;
-- report schedules: sched_type D on sched_date, W weekly on weekday, B month begin, E month end; report screen grade 0: all.
-- Class lists read the course enrolments and teachers of the PowerSchool sync (30_sync.sql, loaded later).

ALTER TABLE ems_students ADD COLUMN IF NOT EXISTS band_num1 varchar(3), ADD COLUMN IF NOT EXISTS band_num2 varchar(10),
    ADD COLUMN IF NOT EXISTS band_num3 varchar(5), ADD COLUMN IF NOT EXISTS student_number varchar(20),
    ADD COLUMN IF NOT EXISTS treaty_status int, ADD COLUMN IF NOT EXISTS previous_schools text,
    ADD COLUMN IF NOT EXISTS ror varchar(10), ADD COLUMN IF NOT EXISTS bor varchar(10), ADD COLUMN IF NOT EXISTS updated_by bigint;
ALTER TABLE ems_student_registration ADD COLUMN IF NOT EXISTS reg_date timestamp;

CREATE TABLE tbl_student_profile (student_id int PRIMARY KEY, kg_la_benchmark varchar, kg_math_benchmark varchar,
    accomodations_3 varchar, accomodations_6 varchar, accomodations_9 varchar, exemptions_3 varchar, exemptions_6 varchar,
    exemptions_9 varchar, la_total_3 varchar, la_total_6 varchar, la_total_9 varchar, la_writing_3 varchar, la_writing_6 varchar,
    la_writing_9 varchar, la_reading_3 varchar, la_reading_6 varchar, la_reading_9 varchar, math_3 varchar, math_6 varchar, math_9 varchar);
CREATE TABLE tbl_pat_results (student_id int, test_grade int, la_total varchar, math varchar, PRIMARY KEY (student_id, test_grade));
CREATE TABLE IF NOT EXISTS ems_student_oneyear_profile (student_reg_id int PRIMARY KEY, attendance varchar(20), program varchar(50),
    program_comment varchar(100), starlevel_sep varchar(20), starlevel_nov varchar(20), starlevel_march varchar(20), starlevel_june varchar(20));
CREATE TABLE tbl_student_comments (comment_id serial PRIMARY KEY, student_reg_id int, comment text, comment_by_user_id int,
    comment_date timestamp DEFAULT now());
CREATE TABLE tbl_student_interventions (intervention_id serial PRIMARY KEY, student_reg_id int, comments varchar,
    comment_by_user_id int, intervention_date timestamp DEFAULT now(), type int DEFAULT 0, status char(1) DEFAULT 'A', ps_log_id int UNIQUE);
CREATE TABLE tbl_ps_interventions (ps_log_id int PRIMARY KEY, ps_student_id int, log_date timestamp, type int, status char(1),
    comments varchar, author_id int);
CREATE TABLE tbl_student_cur_level (cur_level_id serial PRIMARY KEY, student_reg_id int, cur_writing_level varchar,
    cur_math_level varchar, cur_reading_level varchar, updated_date timestamp);
CREATE TABLE tbl_student_benchmarks (bmark_id serial PRIMARY KEY, student_id int, b_date timestamp, kg_la_benchmark varchar,
    kg_math_benchmark varchar);
CREATE TABLE tbl_student_cts (id serial PRIMARY KEY, ems_student_id int, cts_name varchar, cts_credits int, cts_grade_level int,
    user_id bigint);
CREATE TABLE tbl_la_writing_marks (student_reg_id int, kind char(2), ideas_m int, org_m int, voc_m int, sf_m int, voice_m int,
    conv_m int, num int, ave_m float8, grade_ave_m float8, ideas varchar, org varchar, voc varchar, sf varchar, voice varchar,
    conv varchar, ave varchar, grade_ave varchar, rubric varchar, PRIMARY KEY (student_reg_id, kind));
CREATE TABLE tbl_math_marks (student_reg_id int, term_no int, kn_gr_level_used smallint, kn_below_num smallint,
    kn_approaching_num smallint, kn_at smallint, kn_total_qstn smallint, kn_total_points numeric, kn_gr_level_achieved smallint,
    sk_gr_level_used smallint, sk_total_qstn numeric, sk_total_points numeric, sk_gr_level_achieved smallint, comments varchar,
    req_res boolean, staff_id_created int, date_tested timestamp, kn_calc_detail boolean, PRIMARY KEY (student_reg_id, term_no));
CREATE TABLE tbl_la_reading_marks (student_reg_id int, test_date timestamp, term_no int, fill_form varchar, wra float8, rfa float8,
    rfa_eq_gr numeric, rfe float8, rfe_desc varchar, rc float8, PRIMARY KEY (student_reg_id, test_date));
CREATE TABLE tbl_la_reading_16 (student_reg_id int, term_no smallint, spelling varchar, sight_words varchar, compreh varchar,
    fluency varchar, star varchar, sight_words_form int, compreh_form int, fluency_form int, star_early varchar, compreh_score int,
    fluency_score int, compreh_form_n varchar, fluency_form_n varchar, PRIMARY KEY (student_reg_id, term_no));
CREATE TABLE tbl_la_reading_16_comments (student_reg_id int PRIMARY KEY, comments text);
CREATE TABLE tbl_la_reading_jhs (student_reg_id int, term_no smallint, compreh_score int, fluency_score int, compreh_form int,
    fluency_form int, compreh_form_n varchar, fluency_form_n varchar, PRIMARY KEY (student_reg_id, term_no));
CREATE TABLE tbl_att_history_sum (org_name varchar, school_year int, mon_no int, att_avg numeric, PRIMARY KEY (org_name, school_year, mon_no));
CREATE TABLE tbl_staff (user_id int PRIMARY KEY, email varchar, top_org_id int);
CREATE TABLE tbl_report_schedules (user_id int, report_id int, user_sched_no smallint, sched_type char(1), sched_date date,
    weekday char(1), PRIMARY KEY (user_id, report_id, user_sched_no));
CREATE TABLE tbl_report_deliveries (user_id int, report_id int, user_sched_no smallint, deliver_date char(10), deliver_time char(8),
    suc boolean);
CREATE TABLE tbl_rpt_conv_req (doc_id serial PRIMARY KEY, user_id int, report_id int, school_year int, sql_script varchar,
    title varchar, begin_date timestamp, end_date timestamp, main_title varchar, user_sched_no smallint,
    request_time timestamp DEFAULT now(), rpt_file_name varchar, suc boolean);
CREATE TABLE tbl_rpt_screens (top_org_id int, ps_school_id int, grade_id int, rpt_scr_no int, PRIMARY KEY (top_org_id, ps_school_id, grade_id));
CREATE TABLE tbl_student_transfers (student_id int, from_school_id int, to_school_id int, request_by_id bigint, login_id bigint,
    approved timestamp DEFAULT now());
CREATE TABLE tbl_student_contacts (student_id int PRIMARY KEY, address1 varchar, city varchar, province varchar, postal_code varchar,
    phone_area1 varchar, phone_f1 varchar, phone_l1 varchar, g1_f_name varchar, g1_l_name varchar, g1_phone_area1 varchar,
    g1_phone_f1 varchar, g1_phone_l1 varchar, login_id bigint);

CREATE VIEW v_student_profiles AS SELECT * FROM ems_student_registration r
    JOIN (SELECT student_id, ps_student_id, f_name, l_name, m_initial, dob, gender, prov_id FROM ems_students) s USING (student_id)
    LEFT JOIN ems_student_oneyear_profile y USING (student_reg_id) LEFT JOIN tbl_student_profile p USING (student_id);

CREATE FUNCTION ems_get_student_reg_id_by_schoolyear(student_id int, school_year int) RETURNS SETOF ems_student_registration
LANGUAGE sql AS $$ SELECT * FROM ems_student_registration WHERE student_id = $1 AND school_year = $2 $$;
CREATE FUNCTION ems_get_latest_student_reg_id(student_id int) RETURNS SETOF ems_student_registration LANGUAGE sql AS
$$ SELECT * FROM ems_student_registration WHERE student_id = $1 ORDER BY school_year DESC, student_reg_id DESC LIMIT 1 $$;
CREATE FUNCTION ems_get_all_current_students() RETURNS SETOF v_student_profiles LANGUAGE sql AS
$$ SELECT * FROM v_student_profiles WHERE enroll_status = 'A' AND school_year = extract(year FROM now() - interval '7 months')
   ORDER BY l_name, f_name $$;
CREATE FUNCTION ems_get_student_reg_school_years(student_id int) RETURNS TABLE (school_year int, student_reg_id int) LANGUAGE sql AS
$$ SELECT r.school_year, r.student_reg_id FROM ems_student_registration r WHERE r.student_id = $1 ORDER BY 1 DESC $$;
CREATE FUNCTION proc_get_dossier_powerschool(top_org_id int, powerschool_id int) RETURNS SETOF v_student_profiles LANGUAGE sql AS
$$ SELECT * FROM v_student_profiles WHERE ps_student_id = $2 AND student_id IN (SELECT student_id FROM ems_students WHERE top_org_id = $1)
   ORDER BY school_year DESC $$;

CREATE FUNCTION ems_profiles(sy int, sch int, gr int, org int DEFAULT NULL, ids varchar DEFAULT NULL) RETURNS SETOF v_student_profiles
LANGUAGE sql AS $$ SELECT * FROM v_student_profiles WHERE school_year = $1 AND school_id = coalesce($2, school_id)
   AND grade_id = coalesce($3, grade_id) AND top_org_id = coalesce($4, top_org_id)
   AND ($5 IS NULL OR school_id = ANY (string_to_array($5, ',')::int[])) ORDER BY school_id, grade_id, l_name, f_name $$;
CREATE FUNCTION ems_collect_students_profiles_new(school_year int) RETURNS SETOF v_student_profiles LANGUAGE sql AS
$$ SELECT * FROM ems_profiles($1, NULL, NULL) $$;
CREATE FUNCTION ems_collect_students_profiles(school_year int) RETURNS SETOF v_student_profiles LANGUAGE sql AS
$$ SELECT * FROM ems_profiles($1, NULL, NULL) $$;
CREATE FUNCTION ems_collect_students_profiles_one_grade_new(school_year int, grade_id int) RETURNS SETOF v_student_profiles
LANGUAGE sql AS $$ SELECT * FROM ems_profiles($1, NULL, $2) $$;
CREATE FUNCTION ems_collect_students_profiles_one_grade(school_year int, grade_id int) RETURNS SETOF v_student_profiles
LANGUAGE sql AS $$ SELECT * FROM ems_profiles($1, NULL, $2) $$;
CREATE FUNCTION ems_collect_students_profiles_one_school(school_year int, school_id int) RETURNS SETOF v_student_profiles
LANGUAGE sql AS $$ SELECT * FROM ems_profiles($1, $2, NULL) $$;
CREATE FUNCTION ems_collect_students_profiles_one_school_grade_new(school_year int, school_id int, grade_id int)
RETURNS SETOF v_student_profiles LANGUAGE sql AS $$ SELECT * FROM ems_profiles($1, $2, $3) $$;
CREATE FUNCTION ems_collect_students_profiles_one_school_grade(school_year int, school_id int, grade_id int)
RETURNS SETOF v_student_profiles LANGUAGE sql AS $$ SELECT * FROM ems_profiles($1, $2, $3) $$;
CREATE FUNCTION ems_collect_students_profiles_all_in_one(top_org_id int, school_year int, school_ids varchar, grade_id int)
RETURNS SETOF v_student_profiles LANGUAGE sql AS $$ SELECT * FROM ems_profiles($2, NULL, $4, $1, $3) $$;

CREATE FUNCTION ems_get_student_profile1(student_reg_id int) RETURNS SETOF v_student_profiles LANGUAGE sql AS
$$ SELECT * FROM v_student_profiles WHERE student_reg_id = $1 $$;
CREATE FUNCTION ems_get_student_profile1_new(student_reg_id int) RETURNS SETOF v_student_profiles LANGUAGE sql AS
$$ SELECT * FROM v_student_profiles WHERE student_reg_id = $1 $$;
CREATE FUNCTION ems_get_oneyear_student_profile(student_reg_id int, staff_id int) RETURNS SETOF v_student_profiles LANGUAGE sql AS
$$ SELECT * FROM v_student_profiles WHERE student_reg_id = $1 $$;
CREATE FUNCTION ems_get_oneyear_student_profile_new(student_reg_id int, staff_id int) RETURNS SETOF v_student_profiles LANGUAGE sql AS
$$ SELECT * FROM v_student_profiles WHERE student_reg_id = $1 $$;
CREATE FUNCTION ems_get_student_profile_allinone_cur_year_new(student_reg_id int) RETURNS SETOF refcursor LANGUAGE plpgsql AS $$
DECLARE a refcursor; b refcursor; c refcursor; d refcursor;
BEGIN
    OPEN a FOR SELECT * FROM v_student_profiles v WHERE v.student_reg_id = $1; RETURN NEXT a;
    OPEN b FOR SELECT * FROM tbl_student_comments t WHERE t.student_reg_id = $1 ORDER BY t.comment_date; RETURN NEXT b;
    OPEN c FOR SELECT * FROM tbl_student_interventions t WHERE t.student_reg_id = $1 ORDER BY t.intervention_date; RETURN NEXT c;
    OPEN d FOR SELECT * FROM tbl_student_cur_level t WHERE t.student_reg_id = $1 ORDER BY t.updated_date; RETURN NEXT d;
END $$;
CREATE FUNCTION ems_get_student_profile_allinone_cur_year(student_reg_id int) RETURNS SETOF refcursor LANGUAGE sql AS
$$ SELECT ems_get_student_profile_allinone_cur_year_new($1) $$;
CREATE FUNCTION ems_SaveStudentProfile1(student_id int, kg_la_benchmark varchar, kg_math_benchmark varchar, accomodations_3 varchar,
    accomodations_6 varchar, accomodations_9 varchar, exemptions_3 varchar, exemptions_6 varchar, exemptions_9 varchar,
    la_total_3 varchar, la_total_6 varchar, la_total_9 varchar, la_writing_3 varchar, la_writing_6 varchar, la_writing_9 varchar,
    la_reading_3 varchar, la_reading_6 varchar, la_reading_9 varchar, math_3 varchar, math_6 varchar, math_9 varchar)
RETURNS void LANGUAGE sql AS $$ DELETE FROM tbl_student_profile WHERE student_id = $1;
    INSERT INTO tbl_student_profile VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12, $13, $14, $15, $16, $17, $18, $19, $20, $21) $$;
CREATE FUNCTION ems_save_oneyear_student_profile1(student_reg_id int, attendance varchar, program varchar, program_comment varchar)
RETURNS void LANGUAGE sql AS $$ INSERT INTO ems_student_oneyear_profile (student_reg_id, attendance, program, program_comment)
    VALUES ($1, $2, $3, $4) ON CONFLICT (student_reg_id) DO UPDATE SET attendance = $2, program = $3, program_comment = $4 $$;
CREATE FUNCTION ems_save_oneyear_student_profile2(student_reg_id int, starlevel_nov varchar, starlevel_march varchar,
    starlevel_june varchar, starlevel_sep varchar) RETURNS void LANGUAGE sql AS
$$ INSERT INTO ems_student_oneyear_profile (student_reg_id, starlevel_nov, starlevel_march, starlevel_june, starlevel_sep)
    VALUES ($1, $2, $3, $4, $5) ON CONFLICT (student_reg_id) DO UPDATE SET starlevel_nov = $2, starlevel_march = $3,
    starlevel_june = $4, starlevel_sep = $5 $$;
CREATE FUNCTION ems_fetch_PAT_to_stu_profile_new() RETURNS void LANGUAGE sql AS $$
    INSERT INTO tbl_student_profile (student_id) SELECT DISTINCT student_id FROM tbl_pat_results ON CONFLICT DO NOTHING;
    UPDATE tbl_student_profile p SET la_total_3 = coalesce(t3, la_total_3), math_3 = coalesce(m3, math_3),
        la_total_6 = coalesce(t6, la_total_6), math_6 = coalesce(m6, math_6), la_total_9 = coalesce(t9, la_total_9),
        math_9 = coalesce(m9, math_9)
    FROM (SELECT student_id, max(la_total) FILTER (WHERE test_grade = 3) t3, max(math) FILTER (WHERE test_grade = 3) m3,
        max(la_total) FILTER (WHERE test_grade = 6) t6, max(math) FILTER (WHERE test_grade = 6) m6,
        max(la_total) FILTER (WHERE test_grade = 9) t9, max(math) FILTER (WHERE test_grade = 9) m9
        FROM tbl_pat_results GROUP BY student_id) r WHERE r.student_id = p.student_id $$;
CREATE FUNCTION ems_get_student_achv_sum(student_reg_id int) RETURNS TABLE (subject text, assessments bigint, latest varchar)
LANGUAGE sql AS $$
    SELECT 'LA writing', count(*), (array_agg(grade_ave ORDER BY kind DESC))[1] FROM tbl_la_writing_marks WHERE student_reg_id = $1
    UNION ALL SELECT 'Math', count(*), (array_agg(coalesce(sk_gr_level_achieved, kn_gr_level_achieved)::varchar ORDER BY term_no DESC))[1]
        FROM tbl_math_marks WHERE student_reg_id = $1
    UNION ALL SELECT 'LA reading', count(*), (array_agg(rfa_eq_gr::varchar ORDER BY test_date DESC))[1]
        FROM tbl_la_reading_marks WHERE student_reg_id = $1 $$;

CREATE FUNCTION ems_add_new_student_oneyear_comments(student_reg_id int, comment text, comment_by_user_id int) RETURNS int
LANGUAGE sql AS $$ INSERT INTO tbl_student_comments (student_reg_id, comment, comment_by_user_id) VALUES ($1, $2, $3) RETURNING comment_id $$;
CREATE FUNCTION ems_save_student_oneyear_comments(comment_id int, comment text, comment_by_user_id int) RETURNS void LANGUAGE sql AS
$$ UPDATE tbl_student_comments SET comment = $2, comment_by_user_id = $3 WHERE comment_id = $1 $$;
CREATE FUNCTION ems_del_student_oneyear_comments(comment_id int) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_student_comments WHERE comment_id = $1 $$;
CREATE FUNCTION ems_get_student_oneyear_comment_byid(comment_id int) RETURNS SETOF tbl_student_comments LANGUAGE sql AS
$$ SELECT * FROM tbl_student_comments WHERE comment_id = $1 $$;
CREATE FUNCTION ems_get_oneyear_comments_by_reg_id(student_reg_id int, staff_id int) RETURNS SETOF tbl_student_comments LANGUAGE sql AS
$$ SELECT * FROM tbl_student_comments WHERE student_reg_id = $1 ORDER BY comment_date, comment_id $$;

CREATE FUNCTION ems_add_new_intervention(student_reg_id int, comments varchar, comment_by_user_id int) RETURNS void LANGUAGE sql AS
$$ INSERT INTO tbl_student_interventions (student_reg_id, comments, comment_by_user_id) VALUES ($1, $2, $3) $$;
CREATE FUNCTION ems_update_intervention(intervention_id int, comments varchar, comment_by_user_id int) RETURNS void LANGUAGE sql AS
$$ UPDATE tbl_student_interventions SET comments = $2, comment_by_user_id = $3 WHERE intervention_id = $1 $$;
CREATE FUNCTION ems_get_student_interventions(student_reg_id int) RETURNS SETOF tbl_student_interventions LANGUAGE sql AS
$$ SELECT * FROM tbl_student_interventions WHERE student_reg_id = $1 ORDER BY intervention_date, intervention_id $$;
CREATE FUNCTION ems_get_student_intervention_byid(intervention_id int) RETURNS SETOF tbl_student_interventions LANGUAGE sql AS
$$ SELECT * FROM tbl_student_interventions WHERE intervention_id = $1 $$;
CREATE FUNCTION ems_synch_interventoin_from_ps_new() RETURNS void LANGUAGE sql AS $$
    INSERT INTO tbl_student_interventions (student_reg_id, comments, comment_by_user_id, intervention_date, type, status, ps_log_id)
    SELECT r.student_reg_id, p.comments, p.author_id, p.log_date, p.type, p.status, p.ps_log_id FROM tbl_ps_interventions p
    JOIN ems_students s ON s.ps_student_id = p.ps_student_id JOIN ems_student_registration r ON r.student_id = s.student_id
        AND r.school_year = extract(year FROM p.log_date - interval '7 months')
    ON CONFLICT (ps_log_id) DO UPDATE SET comments = EXCLUDED.comments, type = EXCLUDED.type, status = EXCLUDED.status $$;
CREATE FUNCTION ems_synch_interventoin_from_ps() RETURNS void LANGUAGE sql AS $$ SELECT ems_synch_interventoin_from_ps_new() $$;
CREATE VIEW v_interventions AS SELECT i.*, r.school_id, r.grade_id, r.enroll_status, s.ps_student_id, s.f_name, s.l_name, o.auth_cd
    FROM tbl_student_interventions i JOIN ems_student_registration r USING (student_reg_id) JOIN ems_students s USING (student_id)
    JOIN tbl_top_orgs o ON o.top_org_id = r.top_org_id;
CREATE FUNCTION ps_rpt_intervention_summary("from" timestamp, "to" timestamp, auth_cd varchar)
RETURNS TABLE (school_id int, type int, interventions bigint, completed bigint, students bigint) LANGUAGE sql AS
$$ SELECT v.school_id, v.type, count(*), count(*) FILTER (WHERE v.status = 'C'), count(DISTINCT v.student_reg_id) FROM v_interventions v
   WHERE v.intervention_date BETWEEN $1 AND $2 AND v.auth_cd = $3 GROUP BY 1, 2 ORDER BY 1, 2 $$;
CREATE FUNCTION ps_rpt_interventions(ps_id int, "from" timestamp, "to" timestamp, type int, incom int, incoma int, inactive int,
    auth_cd varchar) RETURNS SETOF v_interventions LANGUAGE sql AS
$$ SELECT * FROM v_interventions v WHERE $1 IN (0, v.school_id) AND v.intervention_date BETWEEN $2 AND $3 AND $4 IN (0, v.type)
   AND CASE WHEN v.status = 'C' THEN $5 = 1 ELSE $6 = 1 END AND ($7 = 1 OR v.enroll_status = 'A') AND v.auth_cd = $8
   ORDER BY v.school_id, v.l_name, v.intervention_date $$;

CREATE FUNCTION ems_add_student_cur_level(student_reg_id int, cur_writing_level varchar, cur_math_level varchar,
    cur_reading_level varchar, updateddate timestamp) RETURNS int LANGUAGE sql AS
$$ INSERT INTO tbl_student_cur_level (student_reg_id, cur_writing_level, cur_math_level, cur_reading_level, updated_date)
   VALUES ($1, $2, $3, $4, $5) RETURNING cur_level_id $$;
CREATE FUNCTION ems_update_student_cur_level(cur_level_id int, cur_writing_level varchar, cur_math_level varchar,
    cur_reading_level varchar, updateddate timestamp) RETURNS void LANGUAGE sql AS
$$ UPDATE tbl_student_cur_level SET cur_writing_level = $2, cur_math_level = $3, cur_reading_level = $4, updated_date = $5
   WHERE cur_level_id = $1 $$;
CREATE FUNCTION ems_get_student_cur_level(student_reg_id int) RETURNS SETOF tbl_student_cur_level LANGUAGE sql AS
$$ SELECT * FROM tbl_student_cur_level WHERE student_reg_id = $1 ORDER BY updated_date, cur_level_id $$;
CREATE FUNCTION ems_del_student_cur_level(cur_level_id int) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_student_cur_level WHERE cur_level_id = $1 $$;

CREATE FUNCTION ems_add_student_benchmark(student_id int, b_date timestamp, kg_la_benchmark varchar, kg_math_benchmark varchar)
RETURNS int LANGUAGE sql AS $$ INSERT INTO tbl_student_benchmarks (student_id, b_date, kg_la_benchmark, kg_math_benchmark)
   VALUES ($1, $2, $3, $4) RETURNING bmark_id $$;
CREATE FUNCTION ems_update_student_benchmark(bmark_id int, b_date timestamp, kg_la_benchmark varchar, kg_math_benchmark varchar)
RETURNS void LANGUAGE sql AS
$$ UPDATE tbl_student_benchmarks SET b_date = $2, kg_la_benchmark = $3, kg_math_benchmark = $4 WHERE bmark_id = $1 $$;
CREATE FUNCTION ems_get_student_benchmarks(student_id int) RETURNS SETOF tbl_student_benchmarks LANGUAGE sql AS
$$ SELECT * FROM tbl_student_benchmarks WHERE student_id = $1 ORDER BY b_date, bmark_id $$;
CREATE FUNCTION ems_del_one_student_benchmark(bmark_id int) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_student_benchmarks WHERE bmark_id = $1 $$;

CREATE FUNCTION ems_save_cts_entry(ems_student_id int, cts_name varchar, cts_credits int, cts_grade_level int, user_id bigint)
RETURNS void LANGUAGE sql AS $$ INSERT INTO tbl_student_cts (ems_student_id, cts_name, cts_credits, cts_grade_level, user_id)
   VALUES ($1, $2, $3, $4, $5) $$;
CREATE FUNCTION ems_delete_cts_entry(id int, user_id bigint) RETURNS void LANGUAGE sql AS $$ DELETE FROM tbl_student_cts WHERE id = $1 $$;
CREATE FUNCTION ems_get_profile_high_school_marks(student_id int, top_org_id int)
RETURNS TABLE (id int, cts_name varchar, cts_credits int, cts_grade_level int, total_credits bigint) LANGUAGE sql AS
$$ SELECT c.id, c.cts_name, c.cts_credits, c.cts_grade_level, sum(c.cts_credits) OVER () FROM tbl_student_cts c
   JOIN ems_students s ON s.student_id = c.ems_student_id WHERE s.student_id = $1 AND s.top_org_id = $2 ORDER BY c.cts_grade_level, c.id $$;

CREATE FUNCTION ems_save_LA_writing_mark_fa(student_reg_id int, fa_ideas_m int, fa_org_m int, fa_voc_m int, fa_sf_m int, fa_voice_m int,
    fa_conv_m int, fa_num int, fa_ave_m float8, grade_ave_m float8, fa_ideas varchar, fa_org varchar, fa_voc varchar, fa_sf varchar,
    fa_voice varchar, fa_conv varchar, fa_ave varchar, grade_ave varchar, rubric varchar) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_la_writing_marks WHERE student_reg_id = $1 AND kind = 'fa';
   INSERT INTO tbl_la_writing_marks VALUES ($1, 'fa', $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12, $13, $14, $15, $16, $17, $18, $19) $$;
CREATE FUNCTION ems_save_LA_writing_mark_sp(student_reg_id int, sp_ideas_m int, sp_org_m int, sp_voc_m int, sp_sf_m int, sp_voice_m int,
    sp_conv_m int, sp_num int, sp_ave_m float8, grade_ave_m float8, sp_ideas varchar, sp_org varchar, sp_voc varchar, sp_sf varchar,
    sp_voice varchar, sp_conv varchar, sp_ave varchar, grade_ave varchar) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_la_writing_marks WHERE student_reg_id = $1 AND kind = 'sp';
   INSERT INTO tbl_la_writing_marks VALUES ($1, 'sp', $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12, $13, $14, $15, $16, $17, $18) $$;
CREATE FUNCTION ems_get_LA_writing_marks_reg_id(student_reg_id int) RETURNS SETOF tbl_la_writing_marks LANGUAGE sql AS
$$ SELECT * FROM tbl_la_writing_marks WHERE student_reg_id = $1 ORDER BY kind $$;

CREATE FUNCTION ems_save_Math_marks(student_reg_id int, term_no int, kn_gr_level_used smallint, kn_below_num smallint,
    kn_approaching_num smallint, kn_at smallint, kn_total_qstn smallint, kn_total_points numeric, kn_gr_level_achieved smallint,
    sk_gr_level_used smallint, sk_total_qstn numeric, sk_total_points numeric, sk_gr_level_achieved smallint, comments varchar,
    req_res boolean, staff_id_created int, date_tested timestamp, kn_calc_detail boolean) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_math_marks WHERE student_reg_id = $1 AND term_no = $2;
   INSERT INTO tbl_math_marks VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12, $13, $14, $15, $16, $17, $18) $$;
CREATE FUNCTION ems_update_Math_marks(student_reg_id int, term_no int, kn_gr_level_used smallint, kn_below_num smallint,
    kn_approaching_num smallint, kn_at smallint, kn_total_qstn smallint, kn_total_points numeric, kn_gr_level_achieved smallint,
    sk_gr_level_used smallint, sk_total_qstn numeric, sk_total_points numeric, sk_gr_level_achieved smallint, comments varchar,
    req_res boolean, staff_id_created int, date_tested timestamp, kn_calc_detail boolean, pre_term_no int) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_math_marks WHERE student_reg_id = $1 AND term_no IN ($2, $19);
   INSERT INTO tbl_math_marks VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12, $13, $14, $15, $16, $17, $18) $$;
CREATE FUNCTION ems_get_Math_marks_by_reg_id(student_reg_id int) RETURNS SETOF tbl_math_marks LANGUAGE sql AS
$$ SELECT * FROM tbl_math_marks WHERE student_reg_id = $1 ORDER BY term_no $$;
CREATE FUNCTION ems_get_Math_marks_by_reg_id_term_no(student_reg_id int, term_no int) RETURNS SETOF tbl_math_marks LANGUAGE sql AS
$$ SELECT * FROM tbl_math_marks WHERE student_reg_id = $1 AND term_no = $2 $$;
CREATE FUNCTION ems_del_Math_marks_by_reg_id_term_no(student_reg_id int, term_no int) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_math_marks WHERE student_reg_id = $1 AND term_no = $2 $$;

CREATE FUNCTION ems_save_LA_reading_marks(student_reg_id int, test_date timestamp, term_no int, fill_form varchar, wra float8,
    rfa float8, rfa_eq_gr numeric, rfe float8, rfe_desc varchar, rc float8) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_la_reading_marks WHERE student_reg_id = $1 AND test_date = $2;
   INSERT INTO tbl_la_reading_marks VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10) $$;
CREATE FUNCTION ems_get_LA_reading_marks_reg_id(student_reg_id int) RETURNS SETOF tbl_la_reading_marks LANGUAGE sql AS
$$ SELECT * FROM tbl_la_reading_marks WHERE student_reg_id = $1 ORDER BY test_date $$;
CREATE FUNCTION ems_get_LA_reading_marks_details(student_reg_id int, test_date timestamp) RETURNS SETOF tbl_la_reading_marks
LANGUAGE sql AS $$ SELECT * FROM tbl_la_reading_marks WHERE student_reg_id = $1 AND test_date = $2 $$;
CREATE FUNCTION ems_del_LA_reading_marks(student_reg_id int, test_date timestamp) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_la_reading_marks WHERE student_reg_id = $1 AND test_date = $2 $$;
CREATE FUNCTION ems_save_LA_reading_marks_16_dtl(student_reg_id int, term_no smallint, spelling varchar, sight_words varchar,
    compreh varchar, fluency varchar, star varchar, sight_words_form int, compreh_form int, fluency_form int, star_early varchar)
RETURNS void LANGUAGE sql AS $$ DELETE FROM tbl_la_reading_16 WHERE student_reg_id = $1 AND term_no = $2;
   INSERT INTO tbl_la_reading_16 VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11) $$;
CREATE FUNCTION ems_save_LA_reading_marks_16_dtl_new(student_reg_id int, term_no smallint, spelling varchar DEFAULT NULL,
    sight_words varchar DEFAULT NULL, compreh_score int DEFAULT NULL, fluency_score int DEFAULT NULL, star varchar DEFAULT NULL,
    sight_words_form int DEFAULT NULL, compreh_form int DEFAULT NULL, fluency_form int DEFAULT NULL,
    compreh_form_n varchar DEFAULT NULL, fluency_form_n varchar DEFAULT NULL, star_early varchar DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$ DELETE FROM tbl_la_reading_16 WHERE student_reg_id = $1 AND term_no = $2;
   INSERT INTO tbl_la_reading_16 VALUES ($1, $2, $3, $4, NULL, NULL, $7, $8, $9, $10, $13, $5, $6, $11, $12) $$;
CREATE FUNCTION ems_get_LA_reading_marks_16_dtl_reg_id(student_reg_id int, top_org_id int DEFAULT NULL) RETURNS SETOF tbl_la_reading_16
LANGUAGE sql AS $$ SELECT * FROM tbl_la_reading_16 WHERE student_reg_id = $1 AND ($2 IS NULL OR $1 IN
   (SELECT r.student_reg_id FROM ems_student_registration r WHERE r.top_org_id = $2)) ORDER BY term_no $$;
CREATE FUNCTION ems_get_LA_reading_marks_16_dtl_term(student_reg_id int, term_no smallint) RETURNS SETOF tbl_la_reading_16
LANGUAGE sql AS $$ SELECT * FROM tbl_la_reading_16 WHERE student_reg_id = $1 AND term_no = $2 $$;
CREATE FUNCTION ems_del_LA_reading_marks_16(student_reg_id int, term_no smallint) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_la_reading_16 WHERE student_reg_id = $1 AND term_no = $2 $$;
CREATE FUNCTION ems_save_LA_reading_marks_16_comments(student_reg_id int, comments text) RETURNS void LANGUAGE sql AS
$$ INSERT INTO tbl_la_reading_16_comments VALUES ($1, $2) ON CONFLICT (student_reg_id) DO UPDATE SET comments = $2 $$;
CREATE FUNCTION ems_get_LA_reading_marks_16_reg_id(student_reg_id int) RETURNS SETOF tbl_la_reading_16_comments LANGUAGE sql AS
$$ SELECT * FROM tbl_la_reading_16_comments WHERE student_reg_id = $1 $$;
CREATE FUNCTION ems_save_LA_reading_marks_jhs_new(student_reg_id int, term_no smallint, compreh_score int DEFAULT NULL,
    fluency_score int DEFAULT NULL, compreh_form int DEFAULT NULL, fluency_form int DEFAULT NULL, compreh_form_n varchar DEFAULT NULL,
    fluency_form_n varchar DEFAULT NULL) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_la_reading_jhs WHERE student_reg_id = $1 AND term_no = $2;
   INSERT INTO tbl_la_reading_jhs VALUES ($1, $2, $3, $4, $5, $6, $7, $8) $$;
CREATE FUNCTION ems_get_LA_reading_marks_jhs_reg_id(student_reg_id int, top_org_id int DEFAULT NULL) RETURNS SETOF tbl_la_reading_jhs
LANGUAGE sql AS $$ SELECT * FROM tbl_la_reading_jhs WHERE student_reg_id = $1 AND ($2 IS NULL OR $1 IN
   (SELECT r.student_reg_id FROM ems_student_registration r WHERE r.top_org_id = $2)) ORDER BY term_no $$;
CREATE FUNCTION ems_get_LA_reading_marks_jhs_term(student_reg_id int, term_no smallint) RETURNS SETOF tbl_la_reading_jhs
LANGUAGE sql AS $$ SELECT * FROM tbl_la_reading_jhs WHERE student_reg_id = $1 AND term_no = $2 $$;
CREATE FUNCTION ems_del_LA_reading_marks_jhs(student_reg_id int, term_no smallint) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_la_reading_jhs WHERE student_reg_id = $1 AND term_no = $2 $$;

SET check_function_bodies = off;
CREATE FUNCTION ems_class_rows(org int, sy int, sch int, gr int) RETURNS TABLE (ps_teacherid int, home_room varchar, ps_student_id int,
    ps_course_number varchar, student_reg_id int, f_name varchar, l_name varchar) LANGUAGE sql AS
$$ SELECT c.ps_teacherid, r.home_room, s.ps_student_id, c.ps_course_number, r.student_reg_id, s.f_name, s.l_name FROM tbl_crs_enrollments c
   JOIN ems_students s ON s.ps_student_id = c.ps_student_id AND s.top_org_id = c.top_org_id
   JOIN ems_student_registration r ON r.student_id = s.student_id AND r.school_year = c.school_year
   WHERE c.top_org_id = $1 AND c.school_year = $2 AND r.school_id = $3 AND r.grade_id = $4 AND NOT c.deleted $$;
CREATE FUNCTION ems_get_ps_tch_by_sch_gr(top_org_id int, school_year int, ps_school_id int, grade_id int) RETURNS TABLE (ps_teacherid int, lname varchar,
    fname varchar, mname varchar) LANGUAGE sql AS $$ SELECT DISTINCT t.ps_teacherid, t.lname, t.fname, t.mname FROM tbl_ps_teachers t JOIN ems_class_rows($1, $2, $3, $4) c ON c.ps_teacherid = t.ps_teacherid
   WHERE t.top_org_id = $1 ORDER BY 2, 3 $$;
CREATE FUNCTION ems_get_home_room_by_sch_gr_tch(top_org_id int, school_year int, ps_school_id int, grade_id int, ps_teacher_id int)
RETURNS TABLE (home_room varchar) LANGUAGE sql AS
$$ SELECT DISTINCT c.home_room FROM ems_class_rows($1, $2, $3, $4) c WHERE c.ps_teacherid = $5 ORDER BY 1 $$;
CREATE FUNCTION ems_get_students_for_teacher(top_org_id int, school_year int, ps_school_id int, grade_id int, ps_teacher_id int,
    home_room varchar) RETURNS TABLE (student_reg_id int, ps_student_id int, f_name varchar, l_name varchar, ps_course_number varchar)
LANGUAGE sql AS $$ SELECT c.student_reg_id, c.ps_student_id, c.f_name, c.l_name, c.ps_course_number FROM ems_class_rows($1, $2, $3, $4) c WHERE c.ps_teacherid = $5 AND c.home_room = $6 ORDER BY c.l_name, c.f_name, 5 $$;
CREATE FUNCTION ems_assign_student_to_teacher(top_org_id int, ps_student_id int, ps_course_number varchar, ps_teacherid int,
    school_year int, des_ps_teacher_id int) RETURNS void LANGUAGE sql AS
$$ UPDATE tbl_crs_enrollments SET ps_teacherid = $6 WHERE top_org_id = $1 AND ps_student_id = $2 AND ps_course_number = $3
   AND ps_teacherid = $4 AND school_year = $5 $$;
CREATE FUNCTION ems_remove_student_from_teacher(top_org_id int, ps_student_id int, ps_course_number varchar, ps_teacherid int,
    school_year int) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_crs_enrollments WHERE top_org_id = $1 AND ps_student_id = $2 AND ps_course_number = $3 AND ps_teacherid = $4
   AND school_year = $5 $$;

CREATE FUNCTION ems_save_attendance_to_dossier(student_reg_id int, attendance varchar) RETURNS void LANGUAGE sql AS
$$ INSERT INTO ems_student_oneyear_profile (student_reg_id, attendance) VALUES ($1, $2)
   ON CONFLICT (student_reg_id) DO UPDATE SET attendance = $2 $$;
CREATE FUNCTION ems_save_attendance_to_dossier_stu_id_new(student_id int, attendance varchar) RETURNS void LANGUAGE sql AS
$$ SELECT ems_save_attendance_to_dossier(student_reg_id, $2) FROM ems_get_latest_student_reg_id($1) $$;
CREATE FUNCTION ems_save_attendance_to_dossier_stu_id(student_id int, attendance varchar) RETURNS void LANGUAGE sql AS
$$ SELECT ems_save_attendance_to_dossier_stu_id_new($1, $2) $$;
CREATE FUNCTION ems_save_att_history_sum(org_name varchar, school_year int, mon_no int, att_avg numeric) RETURNS void LANGUAGE sql AS
$$ INSERT INTO tbl_att_history_sum VALUES ($1, $2, $3, $4) ON CONFLICT (org_name, school_year, mon_no) DO UPDATE SET att_avg = $4 $$;

CREATE FUNCTION ems_rpt_due(t char, d char, w char DEFAULT NULL) RETURNS SETOF tbl_report_schedules LANGUAGE sql AS
$$ SELECT * FROM tbl_report_schedules s WHERE s.sched_type = $1 AND ($1 <> 'D' OR s.sched_date = $2::date)
   AND ($3 IS NULL OR s.weekday = $3) AND NOT EXISTS (SELECT 1 FROM tbl_report_deliveries x WHERE x.user_id = s.user_id
   AND x.report_id = s.report_id AND x.user_sched_no = s.user_sched_no AND x.deliver_date = $2 AND x.suc) ORDER BY 1, 2, 3 $$;
CREATE FUNCTION ems_get_report_schedules_for_today(todaystr char) RETURNS SETOF tbl_report_schedules LANGUAGE sql AS
$$ SELECT * FROM ems_rpt_due('D', $1) $$;
CREATE FUNCTION ems_get_report_schedules_by_weekday(weekday char, todaystr char) RETURNS SETOF tbl_report_schedules LANGUAGE sql AS
$$ SELECT * FROM ems_rpt_due('W', $2, $1) $$;
CREATE FUNCTION ems_get_report_schedules_for_month_begin(todaystr char) RETURNS SETOF tbl_report_schedules LANGUAGE sql AS
$$ SELECT * FROM ems_rpt_due('B', $1) $$;
CREATE FUNCTION ems_get_report_schedules_for_month_end(todaystr char) RETURNS SETOF tbl_report_schedules LANGUAGE sql AS
$$ SELECT * FROM ems_rpt_due('E', $1) $$;
CREATE FUNCTION ems_save_report_delivery_result(user_id int, report_id int, user_sched_no smallint, deliver_date char,
    deliver_time char, suc boolean) RETURNS void LANGUAGE sql AS $$ INSERT INTO tbl_report_deliveries VALUES ($1, $2, $3, $4, $5, $6) $$;
CREATE FUNCTION ems_get_staff_email_top_org_id(user_id int) RETURNS SETOF tbl_staff LANGUAGE sql AS
$$ SELECT * FROM tbl_staff WHERE user_id = $1 $$;
CREATE FUNCTION dossier_request_rpt_conv(user_id int, report_id int, school_year int, sql_script varchar, title varchar,
    begindate timestamp, enddate timestamp, main_title varchar) RETURNS SETOF tbl_rpt_conv_req LANGUAGE sql AS
$$ INSERT INTO tbl_rpt_conv_req (user_id, report_id, school_year, sql_script, title, begin_date, end_date, main_title)
   VALUES ($1, $2, $3, $4, $5, $6, $7, $8) RETURNING * $$;
CREATE FUNCTION dossier_request_rpt_conv_from_sche(user_id int, report_id int, user_sched_no smallint, school_year int)
RETURNS SETOF tbl_rpt_conv_req LANGUAGE sql AS
$$ INSERT INTO tbl_rpt_conv_req (user_id, report_id, user_sched_no, school_year) VALUES ($1, $2, $3, $4) RETURNING * $$;
CREATE FUNCTION dossier_get_rpt_conv_req() RETURNS SETOF tbl_rpt_conv_req LANGUAGE sql AS
$$ SELECT * FROM tbl_rpt_conv_req WHERE suc IS NULL ORDER BY doc_id $$;
CREATE FUNCTION ems_save_rpt_conv_req_result(doc_id int, rpt_file_name varchar, suc boolean) RETURNS void LANGUAGE sql AS
$$ UPDATE tbl_rpt_conv_req SET rpt_file_name = $2, suc = $3 WHERE doc_id = $1 $$;
CREATE FUNCTION ems_get_rpt_scr_no_for_sch_grade(top_org_id int, ps_school_id int, grade_id int) RETURNS SETOF tbl_rpt_screens
LANGUAGE sql AS $$ SELECT * FROM tbl_rpt_screens WHERE top_org_id = $1 AND ps_school_id = $2 AND $3 IN (0, grade_id) ORDER BY grade_id $$;
CREATE FUNCTION ems_get_rpt_scr_no_by_reg_id(stu_reg_id int) RETURNS SETOF tbl_rpt_screens LANGUAGE sql AS
$$ SELECT c.* FROM tbl_rpt_screens c JOIN ems_student_registration r ON r.top_org_id = c.top_org_id AND r.school_id = c.ps_school_id
   AND r.grade_id = c.grade_id WHERE r.student_reg_id = $1 $$;

CREATE FUNCTION proc_approve_transfer(student_id int, school_request_id int, request_by_id bigint, current_school_id int, login_id bigint)
RETURNS void LANGUAGE sql AS $$
    UPDATE ems_student_registration SET school_id = $2 WHERE student_id = $1 AND school_id = $4
        AND school_year = (SELECT max(school_year) FROM ems_student_registration WHERE student_id = $1);
    INSERT INTO tbl_student_transfers VALUES ($1, $4, $2, $3, $5) $$;
CREATE FUNCTION proc_update_student_info(reg_id int, grade_id int, reg_date timestamp, f_name varchar, m_initial varchar,
    l_name varchar, band_num1 varchar, band_num2 varchar, prov_id varchar, school_id varchar, dob timestamp, gender boolean,
    treaty_status int, previous_schools text, login_id bigint, active boolean, band_num3 varchar, home_room varchar)
RETURNS void LANGUAGE sql AS $$
    UPDATE ems_student_registration SET grade_id = $2, reg_date = $3, home_room = $18,
        enroll_status = CASE WHEN $16 THEN 'A' ELSE 'I' END WHERE student_reg_id = $1;
    UPDATE ems_students s SET f_name = $4, m_initial = $5, l_name = $6, band_num1 = $7, band_num2 = $8, prov_id = $9,
        student_number = $10, dob = $11, gender = $12, treaty_status = $13, previous_schools = $14, updated_by = $15, band_num3 = $17
    FROM ems_student_registration r WHERE r.student_reg_id = $1 AND s.student_id = r.student_id $$;
CREATE FUNCTION proc_update_student_contact(student_id int, address1 varchar, city varchar, province varchar, postal_code varchar,
    phone_area1 varchar, phone_f1 varchar, phone_l1 varchar, g1_f_name varchar, g1_l_name varchar, g1_phone_area1 varchar,
    g1_phone_f1 varchar, g1_phone_l1 varchar, login_id bigint) RETURNS void LANGUAGE sql AS
$$ DELETE FROM tbl_student_contacts WHERE student_id = $1;
   INSERT INTO tbl_student_contacts VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12, $13, $14) $$;
CREATE FUNCTION ems_set_ror_code(student_id int, ror varchar, bor varchar) RETURNS void LANGUAGE sql AS
$$ UPDATE ems_students SET ror = $2, bor = $3 WHERE student_id = $1 $$;
