-- DalreTec: Datenbankschema (MariaDB 10.11)
--
-- Legt alle Tabellen und Spalten an, die das Programm liest und schreibt, dazu die Auswahllisten
-- (generics) und einen ersten Administrator. Mehrfach ausführbar:
--     mysql <datenbank> < 003_DalreTec/schema.sql
--
-- Konventionen des Programms:
--   Schalter (Flags) sind 255 = ja / 0 = nein (Connector.SQL_TRUE); einige Spalten nehmen 1 / 0.
--   status ist DataStatus: 0 angelegt, 1 offen, 2 abgeschlossen, 3 abgebrochen, 4 aktualisiert,
--          6 gelöscht, 8 gebucht, 9 archiviert, 10 geladen, 11 weitergeleitet, 12 geändert.
--   parent_type ist die ModuleId: 2 Artikel, 3 Reklamationen, 5 Firmen, 6 Kontakte, 8 Freigaben,
--          9 Arbeitsanweisungen, 15 Lieferscheine, 17 Belastungen, 18 Aufträge.
--   Nummern von Reklamationen, Lieferscheinen und Belastungen vergibt GetNextNo, Artikel-, Firmen-
--   und Auftragsnummern tippt der Anwender; alle übrigen Schlüssel sind AUTO_INCREMENT.

SET NAMES utf8mb4;

-- ---------------------------------------------------------------- Benutzer und Rechte

-- Eine Rechtespalte je Modul (ModuleDataList.TableName), Werte ModuleRights:
-- 0 kein Zugriff, 1 Besucher, 2 Supporter, 3 Anwender, 4 Vorgesetzter, 5 Manager, 6 Administrator.
-- admin_level: 0 Standardbenutzer, 1 Administrator (> 0 hat alle Rechte).
-- password / temp_password: bcrypt-Hash ($2a$/$2b$, 60 Zeichen); NULL = noch kein Passwort gesetzt.
CREATE TABLE IF NOT EXISTS users (
	user_name      VARCHAR(64)  NOT NULL,
	password       VARCHAR(60)  NULL,
	temp_password  VARCHAR(60)  NULL,
	forename       VARCHAR(64)  NULL,
	surname        VARCHAR(64)  NULL,
	mail           VARCHAR(255) NULL,
	admin_level    INT NOT NULL DEFAULT 0,
	parts          INT NOT NULL DEFAULT 0,
	companies      INT NOT NULL DEFAULT 0,
	contacts       INT NOT NULL DEFAULT 0,
	issues         INT NOT NULL DEFAULT 0,
	processes      INT NOT NULL DEFAULT 0,
	dispatches     INT NOT NULL DEFAULT 0,
	invoices       INT NOT NULL DEFAULT 0,
	releases       INT NOT NULL DEFAULT 0,
	orders         INT NOT NULL DEFAULT 0,
	PRIMARY KEY (user_name),
	KEY ix_users_mail (mail)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------- Allgemeines

-- Auswahllisten: Tabelle, Feld, Schlüssel, Text
CREATE TABLE IF NOT EXISTS generics (
	table_name  VARCHAR(64)  NOT NULL,
	field_name  VARCHAR(64)  NOT NULL,
	no          INT          NOT NULL,
	name        VARCHAR(255) NOT NULL,
	PRIMARY KEY (table_name, field_name, no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Verlauf aller Module (BaseForm.AddUpdate); action ist DataStatus
CREATE TABLE IF NOT EXISTS updates (
	id           INT UNSIGNED NOT NULL AUTO_INCREMENT,
	parent_id    VARCHAR(64)  NOT NULL,
	parent_type  INT          NOT NULL,
	date         DATETIME     NOT NULL,
	action       INT          NOT NULL DEFAULT 0,
	user_name    VARCHAR(64)  NULL,
	comment      TEXT         NULL,
	PRIMARY KEY (id),
	KEY ix_updates_parent (parent_type, parent_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Anhänge (Dateien im Objektordner: group_no 0, Hyperlinks: group_no 1)
CREATE TABLE IF NOT EXISTS attachments (
	id           INT UNSIGNED NOT NULL AUTO_INCREMENT,
	parent_id    VARCHAR(64)  NOT NULL,
	parent_type  INT          NOT NULL,
	name         VARCHAR(255) NOT NULL,
	link         TEXT         NULL,
	group_no     INT          NOT NULL DEFAULT 0,
	created_by   VARCHAR(64)  NULL,
	created_at   DATETIME     NULL,
	PRIMARY KEY (id),
	KEY ix_attachments_parent (parent_type, parent_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Bilder (Datei <MediaPath>/<id>.jpg)
CREATE TABLE IF NOT EXISTS media (
	id           INT UNSIGNED NOT NULL AUTO_INCREMENT,
	parent_id    VARCHAR(64)  NULL,
	parent_type  INT          NULL,
	file_name    VARCHAR(255) NULL,
	keywords     VARCHAR(255) NULL,
	date         DATETIME     NOT NULL DEFAULT CURRENT_TIMESTAMP,
	user_name    VARCHAR(64)  NULL,
	PRIMARY KEY (id),
	KEY ix_media_parent (parent_type, parent_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Logbuch
CREATE TABLE IF NOT EXISTS logs (
	id          INT UNSIGNED NOT NULL AUTO_INCREMENT,
	date        DATETIME     NOT NULL,
	user_name   VARCHAR(64)  NULL,
	process_id  INT UNSIGNED NULL,
	comment     TEXT         NULL,
	PRIMARY KEY (id),
	KEY ix_logs_date (date)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Berichtsvorlagen (data: JSON oder FastReport-XML, bis 16 MB); Liste: flag = 0 AND status = 1,
-- Löschen setzt status = 6
CREATE TABLE IF NOT EXISTS reports (
	id                  INT UNSIGNED NOT NULL AUTO_INCREMENT,
	name                VARCHAR(255) NOT NULL DEFAULT '',
	data                MEDIUMBLOB   NULL,
	module_id           INT          NOT NULL DEFAULT 0,
	module_required     INT          NOT NULL DEFAULT 0,
	password            VARCHAR(64)  NULL,
	mail_subject        VARCHAR(255) NULL,
	mail_body           TEXT         NULL,
	mail_list           TEXT         NULL,
	send_to_company     INT          NOT NULL DEFAULT 0,
	send_to_company_as  INT          NOT NULL DEFAULT 0,
	send_to_others      INT          NOT NULL DEFAULT 0,
	send_to_others_as   INT          NOT NULL DEFAULT 0,
	security_level      INT          NOT NULL DEFAULT 0,
	comment             TEXT         NULL,
	group_no            INT          NOT NULL DEFAULT 0,
	script              MEDIUMTEXT   NULL,
	path                VARCHAR(255) NULL,
	flag                INT          NOT NULL DEFAULT 0,
	status              INT          NOT NULL DEFAULT 1,
	PRIMARY KEY (id),
	KEY ix_reports_module (module_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------- Stammdaten

CREATE TABLE IF NOT EXISTS corporations (
	id    INT UNSIGNED NOT NULL AUTO_INCREMENT,
	name  VARCHAR(255) NOT NULL DEFAULT '',
	PRIMARY KEY (id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Programme (Fahrzeugprojekte); type: 0 Gruppe, 1 Programm (DalretecProgramDataType).
-- Die Auswahllisten zeigen group_no = 1 AND status = 1.
CREATE TABLE IF NOT EXISTS programs (
	id              INT UNSIGNED NOT NULL AUTO_INCREMENT,
	parent_id       INT UNSIGNED NOT NULL DEFAULT 0,
	no              VARCHAR(32)  NOT NULL DEFAULT '',
	name            VARCHAR(255) NULL,
	type            INT          NOT NULL DEFAULT 1,
	group_no        INT          NOT NULL DEFAULT 1,
	status          INT          NOT NULL DEFAULT 1,
	active          INT          NOT NULL DEFAULT 255,
	corporation_id  INT UNSIGNED NULL,
	PRIMARY KEY (id),
	KEY ix_programs_no (no),
	KEY ix_programs_parent (parent_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Fehlerkatalog (Baum: node_type 0 Ordner, 1 Fehler; Ordner haben no = '')
CREATE TABLE IF NOT EXISTS errors (
	id         INT UNSIGNED NOT NULL AUTO_INCREMENT,
	parent_id  INT UNSIGNED NOT NULL DEFAULT 0,
	node_type  INT          NOT NULL DEFAULT 1,
	no         VARCHAR(16)  NOT NULL DEFAULT '',
	name       VARCHAR(240) NULL,
	name_intl  VARCHAR(240) NULL,
	active     INT          NOT NULL DEFAULT 255,
	PRIMARY KEY (id),
	KEY ix_errors_no (no),
	KEY ix_errors_parent (parent_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Firmen; relation 1 Lieferant, 2 Kunde, 3 beides (CompanyCreateDialog); intercompany 0 extern, 1 intern
CREATE TABLE IF NOT EXISTS companies (
	no                VARCHAR(32)  NOT NULL,
	name              VARCHAR(255) NULL,
	status            INT          NOT NULL DEFAULT 1,
	relation          INT          NOT NULL DEFAULT 0,
	phone             VARCHAR(64)  NULL,
	fax               VARCHAR(64)  NULL,
	mail              VARCHAR(255) NULL,
	web               VARCHAR(255) NULL,
	address           TEXT         NULL,
	shipping_address  TEXT         NULL,
	comment           MEDIUMTEXT   NULL,
	country_code      VARCHAR(8)   NULL,
	quality_status    INT          NULL,
	intercompany      INT          NULL DEFAULT 0,
	PRIMARY KEY (no),
	KEY ix_companies_name (name)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Rechnungs- (kind 0) und Lieferadressen (kind 1) einer Firma
CREATE TABLE IF NOT EXISTS company_addresses (
	company_no  VARCHAR(32)  NOT NULL,
	kind        INT          NOT NULL,
	label       VARCHAR(128) NOT NULL,
	address     TEXT         NULL,
	is_default  INT          NOT NULL DEFAULT 0,
	PRIMARY KEY (company_no, kind, label)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS contacts (
	id        INT UNSIGNED NOT NULL AUTO_INCREMENT,
	prefix    INT          NOT NULL DEFAULT 0,
	title     VARCHAR(64)  NULL,
	forename  VARCHAR(64)  NULL,
	surname   VARCHAR(64)  NULL,
	position  VARCHAR(128) NULL,
	phone     VARCHAR(64)  NULL,
	fax       VARCHAR(64)  NULL,
	mobile    VARCHAR(64)  NULL,
	mail      VARCHAR(255) NULL,
	comment   TEXT         NULL,
	status    INT          NOT NULL DEFAULT 1,
	PRIMARY KEY (id),
	KEY ix_contacts_mail (mail)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS contact_companies (
	contact_id    INT UNSIGNED NOT NULL,
	company_no    VARCHAR(32)  NOT NULL,
	is_default    INT          NOT NULL DEFAULT 0,
	do_messaging  INT          NOT NULL DEFAULT 0,
	do_reporting  INT          NOT NULL DEFAULT 0,
	PRIMARY KEY (contact_id, company_no),
	KEY ix_contact_companies_company (company_no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS contact_programs (
	contact_id  INT UNSIGNED NOT NULL,
	program_no  VARCHAR(32)  NOT NULL,
	PRIMARY KEY (contact_id, program_no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------- Artikel (Modul 2)

-- type ist PartType (1 Artikel); category und group_no sind generics-Schlüssel
CREATE TABLE IF NOT EXISTS parts (
	no        VARCHAR(32)   NOT NULL,
	revision  VARCHAR(16)   NULL,
	status    INT           NOT NULL DEFAULT 0,
	name      VARCHAR(255)  NULL,
	category  INT           NULL,
	group_no  INT           NULL,
	type      INT           NOT NULL DEFAULT 1,
	media_id  INT UNSIGNED  NULL,
	location  VARCHAR(64)   NULL,
	suffix    VARCHAR(16)   NULL,
	comment   TEXT          NULL,
	weight    DECIMAL(12,3) NULL,
	PRIMARY KEY (no),
	KEY ix_parts_name (name)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Lieferanten und Kunden eines Artikels; relation 0 Lieferant, 1 Kunde (CompanyRelation),
-- status ist ReleaseStatus (0 offen … 4 nicht erforderlich)
CREATE TABLE IF NOT EXISTS part_companies (
	part_no           VARCHAR(32)   NOT NULL,
	company_no        VARCHAR(32)   NOT NULL,
	relation          INT           NOT NULL DEFAULT 0,
	active            INT           NOT NULL DEFAULT 255,
	release_required  INT           NOT NULL DEFAULT 0,
	status            INT           NOT NULL DEFAULT 0,
	revision          VARCHAR(16)   NULL,
	release_date      DATE          NULL,
	validation_date   DATE          NULL,
	price             DECIMAL(14,4) NULL,
	part_name         VARCHAR(255)  NULL,
	ext_part_no       VARCHAR(64)   NULL,
	purchase_no       VARCHAR(64)   NULL,
	PRIMARY KEY (part_no, company_no),
	KEY ix_part_companies_company (company_no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS part_programs (
	part_no     VARCHAR(32) NOT NULL,
	program_no  VARCHAR(32) NOT NULL,
	PRIMARY KEY (part_no, program_no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Druckliste je Benutzer (mehrfaches Vormerken ist erlaubt)
CREATE TABLE IF NOT EXISTS part_favorites (
	part_no    VARCHAR(32) NOT NULL,
	user_name  VARCHAR(64) NOT NULL,
	KEY ix_part_favorites (user_name, part_no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Bestand je Lagerort: ST Lager, QC Qualitätskontrolle, CO zugesagt, EX extern
CREATE TABLE IF NOT EXISTS stock (
	part_no   VARCHAR(32)   NOT NULL,
	location  VARCHAR(8)    NOT NULL,
	quantity  DECIMAL(14,3) NOT NULL DEFAULT 0,
	PRIMARY KEY (part_no, location)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Sperrbestand je Artikel, Fehler und Lieferant
CREATE TABLE IF NOT EXISTS quarantines (
	part_no      VARCHAR(32) NOT NULL,
	error_no     VARCHAR(16) NOT NULL,
	supplier_no  VARCHAR(32) NOT NULL,
	quantity     INT         NOT NULL DEFAULT 0,
	PRIMARY KEY (part_no, error_no, supplier_no),
	KEY ix_quarantines_supplier (supplier_no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Sperrbuchungen; source 0 Sortierung, 1 Reparatur, 2 Sonstiges (NULL = unbekannt);
-- action ist RejectActions (0 Sperre, 1 Korrektur, 2 Eindämmung, 3 Verschrottung, 4 Rücksendung)
CREATE TABLE IF NOT EXISTS quarantine_details (
	id            INT UNSIGNED NOT NULL AUTO_INCREMENT,
	date          DATETIME     NOT NULL,
	part_no       VARCHAR(32)  NOT NULL,
	supplier_no   VARCHAR(32)  NULL,
	error_no      VARCHAR(16)  NULL,
	quantity      INT          NOT NULL DEFAULT 0,
	user_name     VARCHAR(64)  NULL,
	source        INT          NULL,
	action        INT          NOT NULL DEFAULT 0,
	type          INT          NULL DEFAULT 0,
	comment       TEXT         NULL,
	reference_no  VARCHAR(64)  NULL,
	PRIMARY KEY (id),
	KEY ix_quarantine_details_part (part_no, date)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------- Reklamationen (Modul 3)

-- source IssueSource (0 Lieferung, 1 Gewährleistung, 2 Vorserie), type IssueType, priority 0-3
CREATE TABLE IF NOT EXISTS issues (
	no            VARCHAR(32)   NOT NULL,
	company_no    VARCHAR(32)   NULL,
	contact_name  VARCHAR(128)  NULL,
	date          DATE          NULL,
	status        INT           NOT NULL DEFAULT 0,
	source        INT           NOT NULL DEFAULT 0,
	type          INT           NOT NULL DEFAULT 0,
	title         VARCHAR(255)  NULL,
	champion_id   VARCHAR(64)   NULL,
	reference_no  VARCHAR(64)   NULL,
	description   TEXT          NULL,
	comment       MEDIUMTEXT    NULL,
	priority      INT           NOT NULL DEFAULT 0,
	reported_at   DATETIME      NULL,
	reported_by   VARCHAR(128)  NULL,
	reported      INT           NOT NULL DEFAULT 0,
	hours_sorted  DECIMAL(10,2) NOT NULL DEFAULT 0,
	media_id      INT UNSIGNED  NULL,
	PRIMARY KEY (no),
	KEY ix_issues_company (company_no, date)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS issue_parts (
	issue_no  VARCHAR(32) NOT NULL,
	part_no   VARCHAR(32) NOT NULL,
	error_no  VARCHAR(16) NOT NULL,
	detected  INT         NOT NULL DEFAULT 0,
	rejected  INT         NOT NULL DEFAULT 0,
	comment   TEXT        NULL,
	PRIMARY KEY (issue_no, part_no, error_no),
	KEY ix_issue_parts_part (part_no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS issue_programs (
	issue_no    VARCHAR(32) NOT NULL,
	program_no  VARCHAR(32) NOT NULL,
	PRIMARY KEY (issue_no, program_no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- 4D/8D-Berichte einer Reklamation; status DisciplineStatus (0 offen, 2 abgeschlossen, 3 abgelehnt)
CREATE TABLE IF NOT EXISTS disciplines (
	issue_no      VARCHAR(32) NOT NULL,
	status        INT         NOT NULL DEFAULT 0,
	action        VARCHAR(8)  NULL,
	D4_expected   DATE        NULL,
	D4_completed  DATE        NULL,
	D8_expected   DATE        NULL,
	D8_completed  DATE        NULL,
	performance   INT         NULL,
	PRIMARY KEY (issue_no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Prüfaufträge zu Reklamationen
CREATE TABLE IF NOT EXISTS inspections (
	id           INT UNSIGNED NOT NULL AUTO_INCREMENT,
	issue_no     VARCHAR(32)  NOT NULL,
	status       INT          NOT NULL DEFAULT 1,
	size         INT          NOT NULL DEFAULT 0,
	frequency    INT          NOT NULL DEFAULT 0,
	description  TEXT         NULL,
	comment      TEXT         NULL,
	PRIMARY KEY (id),
	KEY ix_inspections_issue (issue_no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS inspection_details (
	id            INT UNSIGNED NOT NULL AUTO_INCREMENT,
	issue_no      VARCHAR(32)  NOT NULL,
	date          DATE         NULL,
	part_no       VARCHAR(32)  NULL,
	shift         VARCHAR(16)  NULL,
	reference_no  VARCHAR(64)  NULL,
	checked       INT          NOT NULL DEFAULT 0,
	rejected      INT          NOT NULL DEFAULT 0,
	comment       TEXT         NULL,
	PRIMARY KEY (id),
	KEY ix_inspection_details_issue (issue_no, date)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Lieferantenbewertungen je Kunde (corporation) und Zeitraum
CREATE TABLE IF NOT EXISTS ratings (
	id              INT UNSIGNED NOT NULL AUTO_INCREMENT,
	corporation_id  INT UNSIGNED NOT NULL,
	date_from       DATE         NOT NULL,
	date_to         DATE         NOT NULL,
	status          INT          NOT NULL DEFAULT 1,
	PRIMARY KEY (id),
	KEY ix_ratings_period (corporation_id, date_from)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS rating_details (
	rating_id            INT UNSIGNED NOT NULL,
	supplier_no          VARCHAR(32)  NOT NULL,
	received             INT          NOT NULL DEFAULT 0,
	rejected             INT          NOT NULL DEFAULT 0,
	detected             INT          NOT NULL DEFAULT 0,
	reported             INT          NOT NULL DEFAULT 0,
	smr_count            INT          NOT NULL DEFAULT 0,
	dmr_count            INT          NOT NULL DEFAULT 0,
	missing_discipline   INT          NOT NULL DEFAULT 0,
	delayed_discipline   INT          NOT NULL DEFAULT 0,
	discipline_score     INT          NOT NULL DEFAULT 0,
	hours_sorted         INT          NOT NULL DEFAULT 0,
	ppm                  INT          NOT NULL DEFAULT 0,
	rppm                 INT          NOT NULL DEFAULT 0,
	performance          INT          NOT NULL DEFAULT 0,
	avg_performance      INT          NOT NULL DEFAULT 0,
	PRIMARY KEY (rating_id, supplier_no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------- Freigaben (Modul 8)

-- relation 1 Lieferant, 2 Kunde (CompanyRelation2); category_id generics (0 Bemusterung …);
-- *_release_status ReleaseStatus; parent_id 0 = Wurzel
CREATE TABLE IF NOT EXISTS releases (
	id                       INT UNSIGNED NOT NULL AUTO_INCREMENT,
	parent_id                INT UNSIGNED NOT NULL DEFAULT 0,
	status                   INT          NOT NULL DEFAULT 0,
	relation                 INT          NOT NULL DEFAULT 0,
	category_id              INT          NOT NULL DEFAULT 0,
	date                     DATE         NULL,
	description              VARCHAR(255) NULL,
	reference_no             VARCHAR(64)  NULL,
	comment                  MEDIUMTEXT   NULL,
	supplier_no              VARCHAR(32)  NULL,
	customer_no              VARCHAR(32)  NULL,
	supplier_release_status  INT          NOT NULL DEFAULT 0,
	customer_release_status  INT          NOT NULL DEFAULT 0,
	media_id                 INT UNSIGNED NULL,
	PRIMARY KEY (id),
	KEY ix_releases_parent (parent_id),
	KEY ix_releases_supplier (supplier_no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS release_parts (
	release_id    INT UNSIGNED NOT NULL,
	part_no       VARCHAR(32)  NOT NULL,
	name          VARCHAR(255) NULL,
	revision      VARCHAR(16)  NULL,
	status        INT          NOT NULL DEFAULT 0,
	comment       TEXT         NULL,
	ext_part_no   VARCHAR(64)  NULL,
	ext_part_rev  VARCHAR(16)  NULL,
	old_part_no   VARCHAR(32)  NULL,
	action        INT          NULL,
	start_date    DATE         NULL,
	start_ref     VARCHAR(64)  NULL,
	start_vin     VARCHAR(64)  NULL,
	PRIMARY KEY (release_id, part_no),
	KEY ix_release_parts_part (part_no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS release_programs (
	release_id  INT UNSIGNED NOT NULL,
	program_no  VARCHAR(32)  NOT NULL,
	PRIMARY KEY (release_id, program_no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- type: ALRT, CONC, DA, ECO, ECR, EM, IR, PE, PM, SDT, SKIL, SREA
CREATE TABLE IF NOT EXISTS release_references (
	release_id  INT UNSIGNED NOT NULL,
	type        VARCHAR(8)   NOT NULL,
	no          VARCHAR(64)  NOT NULL,
	PRIMARY KEY (release_id, type, no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------- Arbeitsanweisungen (Modul 9)

-- Bereiche (Baum über parent_id)
CREATE TABLE IF NOT EXISTS process_nodes (
	id         INT UNSIGNED NOT NULL AUTO_INCREMENT,
	parent_id  INT UNSIGNED NOT NULL DEFAULT 0,
	no         VARCHAR(32)  NULL,
	name       VARCHAR(64)  NOT NULL DEFAULT '',
	type       INT          NOT NULL DEFAULT 0,
	PRIMARY KEY (id),
	KEY ix_process_nodes_parent (parent_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Stationen (parent_id 0) und ihre Revisionen (parent_id = Station); type ProcessType (generics)
CREATE TABLE IF NOT EXISTS processes (
	id                   INT UNSIGNED NOT NULL AUTO_INCREMENT,
	node_id              INT UNSIGNED NOT NULL DEFAULT 0,
	parent_id            INT UNSIGNED NOT NULL DEFAULT 0,
	no                   VARCHAR(32)  NULL,
	name                 VARCHAR(255) NULL,
	revision             VARCHAR(16)  NULL,
	status               INT          NOT NULL DEFAULT 0,
	type                 INT          NOT NULL DEFAULT 1,
	permission_no        VARCHAR(64)  NULL,
	permission_date      DATE         NULL,
	created_at           DATETIME     NULL,
	created_by           VARCHAR(64)  NULL,
	updated_at           DATETIME     NULL,
	updated_by           VARCHAR(64)  NULL,
	checked_at           DATETIME     NULL,
	checked_by           VARCHAR(64)  NULL,
	archive_comment      TEXT         NULL,
	comment              MEDIUMTEXT   NULL,
	use_shoes            INT          NOT NULL DEFAULT 0,
	use_gloves           INT          NOT NULL DEFAULT 0,
	use_glasses          INT          NOT NULL DEFAULT 0,
	use_esd_protection   INT          NOT NULL DEFAULT 0,
	hazardous_chemicals  INT          NOT NULL DEFAULT 0,
	active               INT          NOT NULL DEFAULT 1,
	PRIMARY KEY (id),
	KEY ix_processes_node (node_id),
	KEY ix_processes_parent (parent_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS process_programs (
	process_id  INT UNSIGNED NOT NULL,
	program_no  VARCHAR(32)  NOT NULL,
	PRIMARY KEY (process_id, program_no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Arbeitsschritte; parent_id = Schritt, von dem kopiert wurde
CREATE TABLE IF NOT EXISTS process_steps (
	id             INT UNSIGNED NOT NULL AUTO_INCREMENT,
	process_id     INT UNSIGNED NOT NULL,
	parent_id      INT UNSIGNED NOT NULL DEFAULT 0,
	media_id       INT UNSIGNED NULL,
	no             VARCHAR(16)  NULL,
	name           TEXT         NULL,
	frequency      VARCHAR(255) NULL,
	method         VARCHAR(255) NULL,
	checks         TEXT         NULL,
	photo_comment  VARCHAR(255) NULL,
	show_photo     INT          NOT NULL DEFAULT 0,
	comment        TEXT         NULL,
	PRIMARY KEY (id),
	KEY ix_process_steps_process (process_id, no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS process_step_programs (
	step_id     INT UNSIGNED NOT NULL,
	program_no  VARCHAR(32)  NOT NULL,
	PRIMARY KEY (step_id, program_no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Prüfmittel und Merkmale einer Station; parent_id = Eintrag, von dem kopiert wurde
CREATE TABLE IF NOT EXISTS process_controls (
	id          INT UNSIGNED NOT NULL AUTO_INCREMENT,
	process_id  INT UNSIGNED NOT NULL,
	parent_id   INT UNSIGNED NOT NULL DEFAULT 0,
	name        VARCHAR(255) NULL,
	class       VARCHAR(16)  NULL,
	device      VARCHAR(64)  NULL,
	value       VARCHAR(255) NULL,
	comment     TEXT         NULL,
	PRIMARY KEY (id),
	KEY ix_process_controls_process (process_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS process_step_controls (
	step_id     INT UNSIGNED NOT NULL,
	control_id  INT UNSIGNED NOT NULL,
	PRIMARY KEY (step_id, control_id),
	KEY ix_process_step_controls_control (control_id)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------- Lieferscheine (Modul 15)

CREATE TABLE IF NOT EXISTS dispatches (
	no                VARCHAR(32)  NOT NULL,
	date              DATETIME     NULL,
	company_no        VARCHAR(32)  NULL,
	status            INT          NOT NULL DEFAULT 0,
	contact_name      VARCHAR(128) NULL,
	reference_no      VARCHAR(64)  NULL,
	comment           TEXT         NULL,
	billing_address   TEXT         NULL,
	shipping_address  TEXT         NULL,
	booking_no        VARCHAR(64)  NULL,
	booking_date      DATETIME     NULL,
	booking_operator  VARCHAR(64)  NULL,
	shipper_no        VARCHAR(64)  NULL,
	shipping_date     DATETIME     NULL,
	is_free           INT          NOT NULL DEFAULT 0,
	PRIMARY KEY (no),
	KEY ix_dispatches_company (company_no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS dispatch_details (
	dispatch_no   VARCHAR(32) NOT NULL,
	part_no       VARCHAR(32) NOT NULL,
	reference_no  VARCHAR(64) NOT NULL DEFAULT '',
	quantity      INT         NOT NULL DEFAULT 0,
	PRIMARY KEY (dispatch_no, part_no, reference_no),
	KEY ix_dispatch_details_reference (reference_no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- Packmittel eines Lieferscheins; Vorlagen: is_template >= 1 und dispatch_no = ''
CREATE TABLE IF NOT EXISTS dispatch_containers (
	dispatch_no  VARCHAR(32)   NOT NULL DEFAULT '',
	name         VARCHAR(128)  NOT NULL,
	quantity     INT           NOT NULL DEFAULT 1,
	length       INT           NOT NULL DEFAULT 0,
	height       INT           NOT NULL DEFAULT 0,
	width        INT           NOT NULL DEFAULT 0,
	units        INT           NOT NULL DEFAULT 0,
	weight       DECIMAL(12,3) NOT NULL DEFAULT 0,
	is_template  INT           NOT NULL DEFAULT 0,
	PRIMARY KEY (dispatch_no, name)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------- Belastungen (Modul 17)

CREATE TABLE IF NOT EXISTS invoices (
	no            VARCHAR(32)  NOT NULL,
	date          DATE         NULL,
	company_no    VARCHAR(32)  NULL,
	tax           DECIMAL(6,4) NOT NULL DEFAULT 0,
	status        INT          NOT NULL DEFAULT 0,
	description   VARCHAR(255) NULL,
	reference_no  VARCHAR(64)  NULL,
	comment       MEDIUMTEXT   NULL,
	PRIMARY KEY (no),
	KEY ix_invoices_company (company_no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- category generics: 1 Material, 2 Hilfsmaterial, 10 Nacharbeit, 90 intern, 98 Bearbeitung, 99 andere
CREATE TABLE IF NOT EXISTS invoice_details (
	invoice_no    VARCHAR(32)   NOT NULL,
	reference_no  VARCHAR(64)   NOT NULL DEFAULT '',
	part_no       VARCHAR(32)   NOT NULL DEFAULT '',
	category      INT           NOT NULL DEFAULT 0,
	description   TEXT          NULL,
	quantity      DECIMAL(14,3) NOT NULL DEFAULT 0,
	value         DECIMAL(14,4) NOT NULL DEFAULT 0,
	PRIMARY KEY (invoice_no, reference_no, part_no, category),
	KEY ix_invoice_details_reference (reference_no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS invoice_programs (
	invoice_no  VARCHAR(32) NOT NULL,
	program_no  VARCHAR(32) NOT NULL,
	PRIMARY KEY (invoice_no, program_no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------- Aufträge (Modul 18)

CREATE TABLE IF NOT EXISTS orders (
	no                VARCHAR(32)  NOT NULL,
	date              DATE         NULL,
	company_no        VARCHAR(32)  NULL,
	contact_name      VARCHAR(128) NULL,
	is_standing       INT          NOT NULL DEFAULT 0,
	billing_address   TEXT         NULL,
	shipping_address  TEXT         NULL,
	status            INT          NOT NULL DEFAULT 0,
	comment           TEXT         NULL,
	PRIMARY KEY (no),
	KEY ix_orders_company (company_no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS order_details (
	order_no         VARCHAR(32)   NOT NULL,
	part_no          VARCHAR(32)   NOT NULL,
	target_date      DATE          NOT NULL,
	unloading_point  VARCHAR(64)   NOT NULL DEFAULT '',
	quantity         DECIMAL(14,3) NOT NULL DEFAULT 0,
	confirmed        DECIMAL(14,3) NOT NULL DEFAULT 0,
	delivered        DECIMAL(14,3) NOT NULL DEFAULT 0,
	cancelled        INT           NOT NULL DEFAULT 0,
	closed           INT           NOT NULL DEFAULT 0,
	comment          TEXT          NULL,
	PRIMARY KEY (order_no, part_no, target_date, unloading_point),
	KEY ix_order_details_part (part_no)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- ---------------------------------------------------------------- Auswahllisten

INSERT IGNORE INTO generics (table_name, field_name, no, name) VALUES
	('parts', 'category', 1, 'Serienteil'),
	('parts', 'category', 2, 'Ersatzteil'),
	('parts', 'category', 3, 'Prototypenteil'),
	('parts', 'category', 4, 'Betriebsmittel'),

	('parts', 'group_no', 1, 'Elektronik'),
	('parts', 'group_no', 2, 'Kunststoffteile'),
	('parts', 'group_no', 3, 'Metallteile'),
	('parts', 'group_no', 4, 'Kabel und Leitungen'),
	('parts', 'group_no', 5, 'Verpackung'),
	('parts', 'group_no', 6, 'Sonstiges'),

	-- ReleaseStatus
	('part_companies', 'status', 0, 'Offen'),
	('part_companies', 'status', 1, 'Vorläufig freigegeben'),
	('part_companies', 'status', 2, 'Freigegeben'),
	('part_companies', 'status', 3, 'Abgelehnt'),
	('part_companies', 'status', 4, 'Nicht erforderlich'),

	-- CompanyRelation
	('part_companies', 'relation', 0, 'Lieferant'),
	('part_companies', 'relation', 1, 'Kunde'),
	('part_companies', 'relation', 2, 'Lieferant und Kunde'),

	('companies', 'quality_status', 0, 'Nicht bewertet'),
	('companies', 'quality_status', 1, 'A – freigegeben'),
	('companies', 'quality_status', 2, 'B – bedingt freigegeben'),
	('companies', 'quality_status', 3, 'C – gesperrt'),

	-- DataStatus
	('release_parts', 'status', 0, 'Angelegt'),
	('release_parts', 'status', 1, 'Offen'),
	('release_parts', 'status', 2, 'Abgeschlossen'),
	('release_parts', 'status', 3, 'Abgebrochen'),

	-- 0 verlangt Anlaufdaten je Artikel, < 2 betrifft den Lieferanten
	('releases', 'category_id', 0, 'Bemusterung'),
	('releases', 'category_id', 1, 'Requalifizierung'),
	('releases', 'category_id', 2, 'Änderung'),

	-- InvoiceCategories / InvoiceDetailDialog
	('invoice_details', 'category', 1, 'Materialkosten'),
	('invoice_details', 'category', 2, 'Hilfsmaterialkosten'),
	('invoice_details', 'category', 10, 'Nacharbeitskosten'),
	('invoice_details', 'category', 90, 'Interne Kosten'),
	('invoice_details', 'category', 98, 'Bearbeitungsgebühren'),
	('invoice_details', 'category', 99, 'Andere'),

	-- ProcessType
	('processes', 'type', 1, 'Arbeitsanweisung'),
	('processes', 'type', 2, 'Sonderanweisung'),

	-- DataStatus (Verlauf)
	('updates', 'action', 0, 'Angelegt'),
	('updates', 'action', 1, 'Aktiviert'),
	('updates', 'action', 2, 'Abgeschlossen'),
	('updates', 'action', 3, 'Abgebrochen'),
	('updates', 'action', 4, 'Aktualisiert'),
	('updates', 'action', 6, 'Gelöscht'),
	('updates', 'action', 8, 'Gebucht'),
	('updates', 'action', 9, 'Archiviert'),
	('updates', 'action', 10, 'Geladen'),
	('updates', 'action', 11, 'Weitergeleitet'),
	('updates', 'action', 12, 'Geändert');

-- ---------------------------------------------------------------- Berichtsvorlagen
-- 386: Quarantäne-Etikett, gedruckt aus der Quarantäne eines Artikels (PartQuarantineDialog.PrintLabel) auf den
-- Etikettendrucker der Einstellungen; Var1..Var4 füllt DalretecReport.SetVariables: Datum, Anwender, Artikel, Fehler.

INSERT IGNORE INTO reports (id, name, data) VALUES (386, 'Quarantäne-Etikett',
'{"type": "Report", "name": "Quarantäne-Etikett", "version": 2,
 "parameters": [{"type": "Parameter", "name": "Var1"}, {"type": "Parameter", "name": "Var2"},
  {"type": "Parameter", "name": "Var3"}, {"type": "Parameter", "name": "Var4"}],
 "pages": [{"type": "Page", "name": "Page1", "paper": "Frei", "paperWidth": 100, "paperHeight": 50,
  "marginLeft": 5, "marginTop": 5, "marginRight": 5, "marginBottom": 5,
  "bands": [{"type": "Band", "name": "Band1", "kind": "reportHeader", "height": 40, "items": [
   {"type": "Text", "name": "Title", "left": 0, "top": 0, "width": 90, "height": 8, "text": "Quarantäne", "font": {"size": 14, "bold": true}},
   {"type": "Text", "name": "Date", "left": 0, "top": 12, "width": 90, "height": 6, "text": "Datum: [Var1]"},
   {"type": "Text", "name": "User", "left": 0, "top": 18, "width": 90, "height": 6, "text": "Anwender: [Var2]"},
   {"type": "Text", "name": "Part", "left": 0, "top": 24, "width": 90, "height": 6, "text": "Artikel: [Var3]"},
   {"type": "Text", "name": "Error", "left": 0, "top": 30, "width": 90, "height": 6, "text": "Fehler: [Var4]"}]}]}]}');

-- ---------------------------------------------------------------- Erster Administrator
-- Ohne Passwort: die Anmeldung fragt beim ersten Mal nach einem neuen.

INSERT IGNORE INTO users (user_name, password, temp_password, forename, surname, mail, admin_level,
		parts, companies, contacts, issues, processes, dispatches, invoices, releases, orders)
	VALUES ('admin', NULL, NULL, '', 'Administrator', NULL, 1, 6, 6, 6, 6, 6, 6, 6, 6, 6);
