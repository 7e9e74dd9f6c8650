; Flashes the C64's border colour
        * = $0801
start   inc $d020       ; ee 20 d0
        jmp start       ; 4c 01 08
