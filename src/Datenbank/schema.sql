-- Zeiterfassung: Schema der UM4-Datenbank (PostgreSQL) mit den Zeilen, auf denen die Logik aufbaut

CREATE TABLE global_parameter (
    name varchar(100) PRIMARY KEY,
    wert varchar(200) NOT NULL
);

CREATE TABLE benutzer (
    id bigint PRIMARY KEY,
    login_name varchar(100) NOT NULL UNIQUE,
    passwort varchar(100) NOT NULL,
    vorname varchar(100) NOT NULL DEFAULT '',
    nachname varchar(100) NOT NULL DEFAULT '',
    iso_card_id bigint UNIQUE,
    nt_sid varchar(200) UNIQUE,
    eintritt date NOT NULL DEFAULT '2000-01-01',
    austritt date NOT NULL DEFAULT '9999-12-31',
    netto_von time,
    netto_bis time,
    soll_minuten int NOT NULL DEFAULT 480,
    ist_admin boolean NOT NULL DEFAULT false
);

CREATE TABLE kunde (
    id bigint PRIMARY KEY,
    bezeichnung varchar(200) NOT NULL,
    aktiv boolean NOT NULL DEFAULT true
);

CREATE TABLE benutzer_kunde (
    benutzer_id bigint NOT NULL REFERENCES benutzer,
    kunde_id bigint NOT NULL REFERENCES kunde,
    PRIMARY KEY (benutzer_id, kunde_id)
);

-- kunde_id NULL: für jeden Kunden
CREATE TABLE projekt (
    id int PRIMARY KEY,
    name varchar(200) NOT NULL,
    kunde_id bigint REFERENCES kunde,
    fore_color int,
    back_color int,
    aktiv boolean NOT NULL DEFAULT true
);

CREATE TABLE taetigkeit (
    id int PRIMARY KEY,
    name varchar(200) NOT NULL,
    kunde_id bigint REFERENCES kunde,
    fore_color int,
    back_color int,
    ist_kommen_gehen boolean NOT NULL DEFAULT false,
    ist_pause boolean NOT NULL DEFAULT false
);

CREATE TABLE stempel (
    id bigserial PRIMARY KEY,
    benutzer_id bigint NOT NULL REFERENCES benutzer,
    zeit timestamptz NOT NULL,
    typ_id int NOT NULL REFERENCES taetigkeit,
    projekt_id int NOT NULL DEFAULT 0 REFERENCES projekt,
    kunde_id bigint NOT NULL DEFAULT 0,
    ist_start boolean NOT NULL,
    kommentar text,
    quelle varchar(200),
    quell_ip bigint,
    offline boolean NOT NULL DEFAULT false
);
CREATE INDEX stempel_benutzer_zeit ON stempel (benutzer_id, zeit);

INSERT INTO global_parameter (name, wert) VALUES
    ('IS_ENTRY_ALWAYS_REQUEST', '0'),
    ('ZE_DISABLE_SKIP_SELECTION', '0'),
    ('ZE_MAX_ARBEITSZEIT', '600'),          -- Minuten bis zum automatischen Gehen
    ('ZE_MAX_ARBEITSZEIT_HALBTAG', '360');

INSERT INTO taetigkeit (id, name, ist_kommen_gehen, ist_pause) VALUES
    (0, 'Kommen/Gehen', true, false),
    (1, 'Pause', false, true);

INSERT INTO projekt (id, name) VALUES (0, 'None');

-- Administrator (UM4-Kennwort: GetUM4Password(0))
INSERT INTO benutzer (id, login_name, passwort, nachname, ist_admin) VALUES (0, 'admin', 'um4admin', 'Administrator', true);
