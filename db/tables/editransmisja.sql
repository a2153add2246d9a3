DROP TABLE IF EXISTS mbiz.editransmisja CASCADE;
CREATE TABLE mbiz.editransmisja (
    transmisjaid serial PRIMARY KEY, unb_0020 varchar(40), dialekt varchar(40), datautworzenia timestamp, datatransmisji timestamp, nadawcaid integer, odbiorcaid integer,
    kontekst varchar(60), transmisja text, status varchar(1), powiazana integer, dokid integer, uzytkownikid integer
);
