SRC := $(shell find src -name '*.cs')
DLL := src/bin/EvreTix.dll
DB := src/App_Data/EvreTix.db

$(DLL): $(SRC)
	mkdir -p src/bin
	mcs -target:library -out:$@ -r:System.Web -r:System.Data -r:System.Configuration -r:Mono.Data.Sqlite $(SRC)

$(DB):
	sqlite3 $@ < src/App_Data/schema.sql

test: $(DLL)
	bash tests/test.sh

run: $(DLL) $(DB)
	bash host/serve.sh src 8080 9000

.PHONY: test run
