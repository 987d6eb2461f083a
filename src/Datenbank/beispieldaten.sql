-- Zeiterfassung: Beispieldaten zum Ausprobieren
INSERT INTO benutzer (id, login_name, passwort, vorname, nachname, iso_card_id, nt_sid, netto_von, netto_bis) VALUES
    (1, 'mmuster', 'geheim', 'Max', 'Muster', 4711, 'S-1-5-21-1000-1001', '07:00', '19:00'),
    (2, 'eberger', 'passwort', 'Erika', 'Berger', NULL, NULL, NULL, NULL);

INSERT INTO kunde (id, bezeichnung, aktiv) VALUES
    (10, 'Stadtwerke Nord', true),
    (20, 'Bäckerei Kranz', true),
    (30, 'Altkunde GmbH', false);

INSERT INTO benutzer_kunde (benutzer_id, kunde_id) VALUES (1, 10), (1, 20), (2, 20);

INSERT INTO projekt (id, name, kunde_id, fore_color, back_color) VALUES
    (101, 'Netzleitstelle', 10, 16777215, 3355545),
    (102, 'Zählerportal', 10, 0, 16766720),
    (201, 'Kassensystem', 20, 0, 13434828);
INSERT INTO projekt (id, name, kunde_id, aktiv) VALUES (202, 'Webshop (ruht)', 20, false);

INSERT INTO taetigkeit (id, name, kunde_id, fore_color, back_color) VALUES
    (2, 'Entwicklung', NULL, 0, 14540253),
    (3, 'Besprechung', NULL, 16777215, 6710886),
    (4, 'Schulung', 20, 0, 16764108);
