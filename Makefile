# Builds the native stand-ins into stubs/lib, CustomActions.dll, the example and the tests, then
# runs the tests under Mono.
LIB = $(CURDIR)/stubs/lib
PACKAGES = $(or $(NUGET_PACKAGES),$(HOME)/.nuget/packages)

test: stubs
	dotnet build example -c Release
	dotnet build tests -c Release
	LD_LIBRARY_PATH=$(LIB) mono $(PACKAGES)/xunit.runner.console/2.9.3/tools/net452/xunit.console.exe tests/bin/Release/net48/CustomActions.Tests.dll -parallel none

stubs: $(LIB)/libMydll_NT.so $(LIB)/libBuMRmvTS.so $(LIB)/libkernel32.so

$(LIB)/lib%.so: stubs/%.c stubs/spool.h
	mkdir -p $(LIB)
	gcc -shared -fPIC -o $@ $< $(shell pkg-config --cflags --libs glib-2.0)

.PHONY: test stubs
